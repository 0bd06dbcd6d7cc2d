/*
 * A shell component for the DOTTRACE program configuration that builds and owns the server-done
 * strategy used for externally launched profiling. Init creates an OpenUiServerDoneStrategy with
 * callbacks into the snapshot manager and registers it for disposal. Strategy returns null before
 * Init and after Dispose.
 */
using System;
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.DataFlow;

namespace JetBrains.dotTrace.Impl
{
  [ShellComponentImplementation(programConfigurations = ProgramConfigurations.DOTTRACE)]
  internal class ExternalLauncherStrategy : IExternalLauncherStrategy
  {
    private readonly Disposables myDisposables = new Disposables("ExternalLauncherStrategy");
    private IServerDoneStrategy myServerDoneStrategy;

    public void Dispose()
    {
      myDisposables.Dispose();
      myServerDoneStrategy = null;
    }

    public virtual void Init()
    {
      var snapshotManager = Shell.Instance.GetComponent<ISnapshotManager>();
      // Both lambdas read the snapshot manager when they are called, not at Init, so they report
      // whichever snapshot is current then. With no current snapshot, the sequence id is
      // Guid.Empty.
      myServerDoneStrategy = new OpenUiServerDoneStrategy("dotTrace", StrategyConstants.ViewerPath, StrategyConstants.LauncherFileName, () => snapshotManager.HasSnapshot, () =>
        {
          ISnapshot snapshot = snapshotManager.CurrentSnapshot.Value;
          return snapshot == null ? Guid.Empty : snapshot.Environment.SequenceGuid;
        }, true);
      myDisposables.Add(myServerDoneStrategy);
    }

    public IServerDoneStrategy Strategy
    {
      get { return myServerDoneStrategy; }
    }
  }
}
