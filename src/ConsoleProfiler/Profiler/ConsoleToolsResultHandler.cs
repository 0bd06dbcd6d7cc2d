/*
 * Receives the profiler's results for the console session. Alerts are logged as errors or
 * warnings, finished logs and snapshots are handed to the done strategy, and each saved snapshot
 * path is announced as a service message with the process id. Exceptions thrown by the strategy
 * are logged rather than passed back to the caller. ExitCode is set when profiling finishes and is
 * read by the runner afterwards.
 */
using JetBrains.dotTrace.ConsoleProfiler.Controller;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Identities;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  public class ConsoleToolsResultHandler : IProfilerResultsHandler
  {
    private readonly ILogger myLogger = Logger.GetLogger<ConsoleToolsResultHandler>();
    private readonly IDoneStrategy myStrategy;
    private readonly MessageServiceOutput myServiceOutput;

    public int? ExitCode { get; private set; }

    public ConsoleToolsResultHandler(IDoneStrategy strategy, MessageServiceOutput serviceOutput)
    {
      myStrategy = strategy;
      myServiceOutput = serviceOutput;
    }
    
    public void OnHostAlert(AlertEventArgs args)
    {
      // Only Error severity is logged as an error; every other severity is logged as a warning.
      if (args.Severity == AlertSeverity.Error) myLogger.Error(args.Message);
      else myLogger.Warn(args.Message);
    }

    public void OnCoreAlert(AlertEventArgs args, int processId, string executable)
    {
      if (args.Severity == AlertSeverity.Error) myLogger.Error(args.Message);
      else myLogger.Warn(args.Message);
    }

    public void OnCoreConnected(CoreIdentity coreIdentity, ProfileeProcessInfo profileeProcessInfo)
    {
    }

    public void OnLogDone(LogDoneEventArgs args, ProfileeProcessInfo processInfo)
    {
      try
      {
        // Any exception from the strategy is caught and logged here instead of escaping to the
        // caller.
        myStrategy.OnLogDone(args);
      }
      catch (System.Exception e)
      {
        myLogger.LogOuterDataException(e);
      }
    }

    public void OnSnapshotDone(SnapshotDoneEventArgs args, ProfileeProcessInfo processInfo)
    {
      try
      {
        // The service message is written only if SaveSnapshot returns without throwing; otherwise
        // the exception is only logged.
        FileSystemPath path = myStrategy.SaveSnapshot(args);
        myServiceOutput.Write(new SnapshotSavedServiceMessage(processInfo.ProcessId, path.FullPath));

      }
      catch (System.Exception e)
      {
        myLogger.LogOuterDataException(e);
      }
    }

    public void OnProfilingFinished(ExitCodeGetter exitCodeGetter)
    {
      // Calls the getter with a ten-second limit and stores whatever it returns, which may be
      // null.
      ExitCode = exitCodeGetter(System.TimeSpan.FromSeconds(10));
    }
  }
}
