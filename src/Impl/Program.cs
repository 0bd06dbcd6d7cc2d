/*
 * Holds a check that a shell instance exists and that its container has reached the READY state.
 */
using JetBrains.Application;
using JetBrains.ComponentModel;

namespace JetBrains.dotTrace.Impl
{
  internal static class Program
  {
    private static bool IsShellStarted
    {
      get { return Shell.HasInstance && Shell.Instance.State == ComponentContainerState.READY; }
    }
  }
}
