/*
 * A shell component that subscribes to the external launcher's SnapShotDone signal and opens the
 * index file of each reported snapshot. The subscription lives in a Disposables list that Dispose
 * releases.
 */
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.DataFlow;
using JetBrains.Threading;

namespace JetBrains.dotTrace.Impl
{
  [ShellComponentInterface, ShellComponentImplementation]
  public class SnapshotDoneTracker : IShellComponent
  {
    private readonly Disposables myDisposables = new Disposables("SnapShotDoneTracker");

    public void Dispose()
    {
      myDisposables.Dispose();
    }

    public void Init()
    {
      myDisposables.Add(Shell.Instance.GetComponent<IExternalLauncher>().SnapShotDone.Advise(args =>
        Shell.Instance.PrimaryDispatcher.BeginInvoke("Snapshot opening", delegate
            {
                ReentrancyGuard.Current.ExecuteOrQueue("OpenSnapshot", () => SnapShotUtil.Open(Shell.Instance.GetComponent<ISnapshotManager>(), Shell.Instance.GetComponent<IThreading>(),
                  Shell.Instance.GetComponent<StrategyConstants>(), args.IndexFile, true));
            })));
    }
  }
}
