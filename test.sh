#!/usr/bin/env bash
# Builds the viewer, the console profiler, the stand-ins and the tests, then runs the tests under mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build dotTrace.slnx -c Release -nologo -v q
export MONO_IOMAP=all
timeout 1800 xvfb-run -a mono tests/bin/Release/xunit.console.exe tests/bin/Release/Tests.dll tests/ConsoleProfiler/bin/Release/ConsoleProfiler.Tests.dll -parallel none -noshadow "$@"
