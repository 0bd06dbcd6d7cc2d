/*
 * Ends a profiling session through a small state machine guarded by one lock. A first cancel, or
 * an expired timeout while still running, queues SaveSnapshot then Disconnect. A further cancel
 * during that snapshot detaches the cores when attached, or kills them otherwise.
 * WaitForProfilingFinished blocks, triggers the timeout snapshot if needed, waits again without
 * limit, then logs either termination by user or the time elapsed since construction.
 */
using System;
using System.Diagnostics;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  public class ProfilingInstanceController
  {
    private enum ProfilerState
    {
      Running,
      TakingSnapshotControlC,
      TakingSnapshotTimeout,
      Canceled
    }

    private readonly ILogger myLogger;
    private readonly MeasureProfilingInstance myProfilingInstance;
    private readonly bool myIsAttach;
    private readonly Stopwatch myStopwatch;
    /// <summary>
    /// Starts as Running, the enum default, and only moves forward: from Running to a
    /// TakingSnapshot state, then to Canceled.
    /// </summary>
    private ProfilerState myProfilerState;
    private readonly object myLockObject = new object();

    public ProfilingInstanceController(ILogger logger, MeasureProfilingInstance profilingInstance, bool isAttach)
    {
      myLogger = logger;
      myProfilingInstance = profilingInstance;
      myIsAttach = isAttach;
      myStopwatch = new Stopwatch();
      myStopwatch.Start();
    }

    public void Cancel()
    {
      lock (myLockObject)
      {
        switch (myProfilerState)
        {
          case ProfilerState.Running:
            myProfilerState = ProfilerState.TakingSnapshotControlC;
            myLogger.Info("Taking a snapshot... To quit without taking the snapshot, press Ctrl+C");
            StopSaveClose();
            break;
          case ProfilerState.TakingSnapshotControlC:
          case ProfilerState.TakingSnapshotTimeout:
            myProfilerState = ProfilerState.Canceled;
            myLogger.Trace("Cancel request from user received. Stopping all cores.");
            if (myIsAttach)
            {
              myLogger.Verbose("Detaching all cores...");
              myProfilingInstance.DetachAllCores(false);
            }
            else
            {
              myLogger.Verbose("Killing all cores...");
              myProfilingInstance.KillAllCores();
            }
            break;
          case ProfilerState.Canceled:
            // Cancels after the cores were already stopped are ignored.
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    public void WaitForProfilingFinished(TimeSpan timeout)
    {
      // A zero timeout is replaced by TimeSpan.MaxValue, so this first wait returns false only
      // when a real timeout elapses.
      if (!myProfilingInstance.WaitForProfilingFinished(timeout == TimeSpan.Zero ? TimeSpan.MaxValue : timeout))
      {
        lock (myLockObject)
        {
          // If a cancel has already moved the state on, the timeout requests no second snapshot.
          if (myProfilerState == ProfilerState.Running)
          {
            myProfilerState = ProfilerState.TakingSnapshotTimeout;
            myLogger.Info("Taking a snapshot on timeout...");
            StopSaveClose();
          }
        }

        // Waits without limit for the queued snapshot and disconnect, or for a kill or detach
        // triggered by a further cancel.
        myProfilingInstance.WaitForProfilingFinished(TimeSpan.MaxValue);
      }

      myStopwatch.Stop();

      lock (myLockObject)
      {
        // Elapsed time is logged in fractional seconds; for example, 12345 ms is logged as 12.345.
        if (myProfilerState == ProfilerState.Canceled)
          myLogger.Error("Profiling was terminated by user");
        else
          myLogger.Info("Profiling is finished in {0} seconds", myStopwatch.ElapsedMilliseconds / 1000.0);
      }
    }
    
    /// <summary>
    /// Queues a snapshot save and then a disconnect, in that order, so the snapshot is requested
    /// before the cores disconnect.
    /// </summary>
    private void StopSaveClose()
    {
      myProfilingInstance.ExecuteOrQueueCoreCommand(MeasureCoreCommand.SaveSnapshot);
      myProfilingInstance.ExecuteOrQueueCoreCommand(MeasureCoreCommand.Disconnect);
    }
  }
}
