/*
 * Runs one console profiling session from setup to exit code. It builds the '##dotTrace'
 * service-message plumbing and assembles a MeasureProfilingInstance from the result handler,
 * snapshot directory controller, PDB writer, command controller, connection tracker and state
 * tracker. It then hands cancellation to a ProfilingInstanceController and blocks until profiling
 * ends. Afterwards it logs the snapshot paths recorded by the strategy and returns the exit code
 * captured by the result handler.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.CommandLine.Interop.ServiceMessages;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ConsoleProfiler.Controller;
using JetBrains.Lifetimes;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Launcher;
using JetBrains.Profiler.PostProcessing.PdbSections;
using JetBrains.Util;
using JetBrains.ProfilingInstance;
using JetBrains.Profiler.Windows.Argument;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  [UsedImplicitly]
  public class ConsoleProfilerRunner
  {
    private readonly Lifetime myLifetime;
    [NotNull] private readonly ILogger myLogger;
    [NotNull] private readonly IThreading myThreading;
    [NotNull] private readonly IHostManager myHostManager;
    [NotNull] private readonly IResultsHandlersModifier myModifier;
    [NotNull] private readonly MessageServiceFactory myMessageServiceFactory;

    public ConsoleProfilerRunner(Lifetime lifetime,
      [NotNull] ILogger logger,
      [NotNull] IThreading threading,
      [NotNull] IHostManager hostManager,
      [NotNull] IResultsHandlersModifier modifier,
      [NotNull] MessageServiceFactory messageServiceFactory)
    {
      myLifetime = lifetime;
      // Every dependency except the lifetime is null-checked, so a missing service fails at
      // construction rather than mid-session.
      myLogger = logger ?? throw new ArgumentNullException(nameof(logger));
      myThreading = threading ?? throw new ArgumentNullException(nameof(threading));
      myHostManager = hostManager ?? throw new ArgumentNullException(nameof(hostManager));
      myModifier = modifier ?? throw new ArgumentNullException(nameof(modifier));
      myMessageServiceFactory = messageServiceFactory?? throw new ArgumentNullException(nameof(messageServiceFactory));
    }

    /// <summary>
    /// Returns the ExitCode recorded by the result handler, which stays null if OnProfilingFinished
    /// never set it. A zero timeout means no limit, as handled in ProfilingInstanceController.
    /// </summary>
    public int? RunProfiler(ProfileConfiguration configuration, 
      IDoneStrategy strategy, 
      TimeSpan timeout,
      ISimpleSignal cancel)
    {
      try
      {
        // Attach mode goes to the command controller and the profiling instance. It also decides
        // whether a later cancel detaches the cores or kills them.
        var isAttach = configuration.Argument is AttachArgument;
        // Input prefixed '##dotTrace' is parsed into these five command types. The same messaging
        // object is shared by the output and the command controller.
        var serviceMessaging = new ServiceMessaging("##dotTrace", new[]{
          typeof(StartServiceCommand),
          typeof(DropServiceCommand),
          typeof(GetSnapshotServiceCommand),
          typeof(DisconnectServiceCommand),
          typeof(HelpServiceCommand)});

        var serviceOutput = myMessageServiceFactory.BuildServiceOutput(serviceMessaging);
        // StateTracker serves both as a viewer and as the command listener, so core state changes
        // and failed commands are reported through the same output.
        var commandListener = new StateTracker(serviceOutput);
        var customProfilingViewer = myMessageServiceFactory.BuildController(isAttach, serviceMessaging, commandListener);
        
        ICustomProfilingViewer pdbWriter = ProfilingInstancePdbSectionWriter.Instance;
        var resultsHandler = new ConsoleToolsResultHandler(strategy, serviceOutput);
        // The snapshot directory from the strategy is passed for both of the first two arguments.
        var directoriesController = new CustomSnapshotDirectoriesController(
          strategy.SaveSnapshotDirPath,
          strategy.SaveSnapshotDirPath,
          null,
          null);
        var connectionTracker = new ConnectionTracker(serviceOutput);
        var profilingInstance = new MeasureProfilingInstance(
          configuration,
          isAttach,
          myHostManager,
          NoHostUI.Instance,
          myThreading,
          NullProgressIndicator.Create(),
          resultsHandler,
          myModifier,
          pdbWriter, directoriesController, customProfilingViewer, connectionTracker, commandListener);

        myLogger.Info("Profiling in progress...");
        var instanceController = new ProfilingInstanceController(myLogger, profilingInstance, isAttach);
        // Each cancel signal calls Cancel while the runner's lifetime lasts. The first requests a
        // snapshot and a disconnect, and a later one detaches or kills the cores.
        cancel.Advise(myLifetime, instanceController.Cancel);

        // Ready is written only after the instance and the cancel handling have been set up.
        serviceOutput.Write(new ReadyServiceMessage());

        var sourceName = myMessageServiceFactory.GetServiceInputSourceName();
        // The hint depends on the input source: 'stdin' means commands are typed into standard
        // input, and any other name is shown as a file to write commands to.
        if (sourceName == "stdin")
          serviceOutput.WriteCustomMessage("You can control profiling by sending command messages to stdin. For details, type ##dotTrace[\"help\"]");
        else  serviceOutput.WriteCustomMessage("You can control profiling by writing command messages to the file: " + sourceName + ". For details, write ##dotTrace[\"help\"] to the file.");

        // Blocks until profiling finishes, including any snapshot taken because the timeout
        // expired.
        instanceController.WaitForProfilingFinished(timeout);

        // For example, one snapshot logs 'Collected snapshot: <path>', while three log a header
        // followed by one path per line. Paths are quoted when needed.
        if (strategy.TakenSnapshotsCount == 0)
          myLogger.Info("No snapshots have been collected");
        else if (strategy.TakenSnapshotsCount == 1)
          myLogger.Info("Collected snapshot: {0}", strategy.TakenSnapshots.First().QuoteIfNeeded());
        else
        {
          myLogger.Info("Collected snapshots:");
          foreach (var snapshot in strategy.TakenSnapshots)
            myLogger.Info("{0}", snapshot.QuoteIfNeeded());
        }

        return resultsHandler.ExitCode;
      }
      catch (LauncherException e)
      {
        // Normalises the ending: 'Failed.' and 'Failed' both become 'Failed.'. The launcher
        // exception is kept as the inner exception.
        throw new Exception(e.Message.TrimEnd('.') + ".", e);
      }
    }
  }
}
