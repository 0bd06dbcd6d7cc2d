/*
 * Turns changes in the profiler's connection list into service messages. Once profiling is about
 * to start, it subscribes for the profiler's lifetime and writes a connected or disconnected
 * message to the shared output, carrying the process id and executable.
 */
using System;
using JetBrains.dotTrace.ConsoleProfiler.Controller;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  public class ConnectionTracker : ICustomProfilingViewer
  {
    private readonly MessageServiceOutput myServiceOutput;
    public ConnectionTracker(MessageServiceOutput serviceOutput)
    {
      myServiceOutput = serviceOutput;
    }
    
    public void BeforeProfilingStarted(Lifetime profilerLifetime, IHostProfileSubscription hostProfileSubscription)
    {
      // The handler runs on BeforeAddRemove and is bound to profilerLifetime, so it writes nothing
      // after that lifetime ends. Actions other than Add and Remove fall through the switch
      // without output.
      hostProfileSubscription.Connections.BeforeAddRemove.Advise(profilerLifetime, args =>
      {
        ProfileeProcessInfo profileeProcessInfo = args.Value.ProfileeProcessInfo;
        switch (args.Action)
        {
          case Collections.Viewable.AddRemove.Add:
            myServiceOutput.Write(new ConnectedServiceMessage(profileeProcessInfo.ProcessId, profileeProcessInfo.Executable));
            break;
          case Collections.Viewable.AddRemove.Remove:
            myServiceOutput.Write(new DisconnectedServiceMessage(profileeProcessInfo.ProcessId, profileeProcessInfo.Executable));
            break;
        }
      });
    }
  }
}
