/*
 * Produces the launcher host artifact for the standalone dotTraceView application from a single
 * build step method. It bundles the environment zone, a per-process launcher subsystem, the
 * product name and version, icons, the splash image and the entry method into one artifact, and
 * registers a file association for .dtp snapshot files.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.BuildScript.Install;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Build;
using JetBrains.Build.Serialization;
using JetBrains.dotTrace.Common.BuildScript;
using JetBrains.dotTrace.resources;
using JetBrains.Standalone.TabWell.Shell.Host;
using JetBrains.Util;

namespace JetBrains.dotTrace.Starter
{
  public static class DotTraceViewHostInstaller
  {
    [BuildStep]
    public static StandaloneLauncherHostArtifact DotTraceLauncher()
    {
      // The arguments are positional, so their order must match the constructor's parameters
      // exactly; reordering them silently swaps values of the same type, such as the two strings
      // or the two icon images.
      return new StandaloneLauncherHostArtifact(
        ZonePart.FromType<IDotTraceEnvironmentZone>(),
        LauncherSubsystem.PerProcess,
        "Example Vendor",
        "dotTraceView",
        ConstantsDotTrace.Version,
        DotTraceClipart.ProductIcon,
        LauncherTabWell.MainMethod,
        false,
        DotTraceClipart.ProductPngSplash,
        "6.1.1",
        new [] {DotTraceClipart.DotTraceDocumentIcon},
        new[] {new FileAssociationEntry(".dtp", "dotTrace Performance Profiling Snapshot", 1)},
        null);
    }
  }
}
