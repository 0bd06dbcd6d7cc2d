/*
 * Supplies the strategy that the external launcher uses when a profiling server finishes,
 * registered for the standalone configuration. The constructor builds one OpenUiServerDoneStrategy
 * from the lifetime, the threading, the UI application, and the moniker name, viewer path and
 * launcher file name held in StrategyConstants. Strategy returns that same instance on every call.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.DataFlow;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.Profiler.ExternalLauncher.ServerDone;
using JetBrains.Threading;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent(ProgramConfigurations.STANDALONE)]
  internal sealed class ExternalLauncherStrategy : IExternalLauncherStrategy
  {
    private readonly IServerDoneStrategy myServerDoneStrategy;

    public ExternalLauncherStrategy([NotNull] Lifetime lifetime, [NotNull] IThreading threading, [NotNull] UIApplication application, [NotNull] StrategyConstants constants)
    {
      // constants is dereferenced on the next line, so it is the one parameter checked here; the
      // others are passed on unchecked.
      if (constants == null) throw new ArgumentNullException("constants");
      myServerDoneStrategy = new OpenUiServerDoneStrategy(lifetime, threading, application, constants.MonikerName, constants.ViewerPath, constants.LauncherFileName, true);
    }

    public IServerDoneStrategy Strategy
    {
      get { return myServerDoneStrategy; }
    }
  }
}
