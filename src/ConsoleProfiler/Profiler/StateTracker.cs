/*
 * Reports per-process profiling state to the service output. Before profiling starts, it watches
 * each connection for the profiler's lifetime. For measure cores it writes Started when the state
 * becomes Collected and Stopped when it becomes ConnectionLost. As the command listener, it maps
 * failed core commands to start, drop or get-snapshot error messages, and writes nothing when
 * snapshot retrieval or disconnect fails.
 */
using System;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ConsoleProfiler.Controller;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  public class StateTracker : ICustomProfilingViewer, IMeasureProfilerCommandProcessingListener
  {
    private readonly MessageServiceOutput myServiceOutput;
    public StateTracker(MessageServiceOutput serviceOutput)
    {
      myServiceOutput = serviceOutput;
    }
    
    public void BeforeProfilingStarted(Lifetime profilerLifetime, IHostProfileSubscription hostProfileSubscription)
    {
      hostProfileSubscription.Connections.ForEachItemFreeThreaded(profilerLifetime, (lt, core) =>
      {
        // Connections that are not measure cores are skipped. The pid and executable are captured
        // once, so the state callbacks reuse them.
        if (!(core is IMeasureCoreHostProfile measureCoreHostProfile)) return;
        int pid = core.ProfileeProcessInfo.ProcessId;
        string executable = core.ProfileeProcessInfo.Executable;
        // The subscription lasts as long as that connection's lifetime lt and sees only new
        // values. States other than the two below write nothing.
        measureCoreHostProfile.MeasureState.Change.Advise_HasNew(lt, state =>
        {
          switch (state.New)
          {
            case MeasureCoreHostProfileStates.Collected:
              myServiceOutput.Write(new StartedServiceMessage(pid, executable));
              break;
            case MeasureCoreHostProfileStates.ConnectionLost:
              myServiceOutput.Write(new StoppedServiceMessage(pid, executable));
              break;
          }
        });
      });
    }
    
    public void OnCommandFailure(IMeasureCoreHostProfile core, MeasureCoreCommand command)
    {
      int processId = core.ProfileeProcessInfo.ProcessId;
      string executable = core.ProfileeProcessInfo.Executable;   
      
      switch (command)
      {
        case MeasureCoreCommand.Start:
          myServiceOutput.Write(new StartErrorServiceMessage(processId, executable));
          break;
        case MeasureCoreCommand.Stop:
        // Stop and Detach failures are both reported as a drop error.
        case MeasureCoreCommand.Detach:
          myServiceOutput.Write(new DropErrorServiceMessage(processId, executable));
          break;
        case MeasureCoreCommand.SaveSnapshot:
        case MeasureCoreCommand.StopSnapshot:
          myServiceOutput.Write(new GetSnapshotErrorServiceMessage(processId, executable));
          break;
        case MeasureCoreCommand.GetSnapshot:
        case MeasureCoreCommand.GetSnapshotStream:
        case MeasureCoreCommand.Disconnect:
          break;
        default:
          // Any command outside the listed values throws, so a new command kind must be added to
          // this switch.
          throw new ArgumentOutOfRangeException(nameof(command), command, null);
      }
    }
  }
}
