/*
 * A shell component for the DOTTRACE configuration that turns one-time initialization off and
 * ignores any exception passed to OnCheckFailed.
 */
using System;
using JetBrains.Application;
using JetBrains.ComponentModel;

namespace JetBrains.dotTrace.Impl
{
  [ShellComponentImplementation(programConfigurations = ProgramConfigurations.DOTTRACE)]
  internal class FakeOneTimeInitializationmanager : OneTimeInitializationManager
  {
    protected override bool IsOneTimeInitAllowed
    {
      get { return false; }
    }

    protected override void OnCheckFailed(Exception ex)
    {
    }
  }
}
