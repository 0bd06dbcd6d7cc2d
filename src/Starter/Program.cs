/*
 * Entry point: runs the standalone application with a DotTraceApplicationBuilder and returns its
 * exit code.
 */
using System;
using JetBrains.dotTrace.Descriptors;

namespace JetBrains.dotTrace.Starter
{
  public static class Program
  {
    /// <summary>
    /// STAThread gives the main thread the single-threaded apartment that WinForms and WPF require.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
      return ProgramHelper.RunStandaloneApplication(args, new DotTraceApplicationBuilder());
    }
  }
}
