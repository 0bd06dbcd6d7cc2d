/*
 * Debug action that is enabled whenever the data context holds any snapshot. It runs the
 * snapshot's full function enumeration as a cancelable single-threaded UI task named "Total
 * check". Because Update tests only for a non-null snapshot, Execute casts again and does nothing
 * if the snapshot is not a PerformanceSnapshot.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.Progress;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.UI.Application.Progress;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class DebugCheckSnapshotStructureActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var performanceSnapshot = context.GetData(DataConstants.Snapshot) as PerformanceSnapshot;
      if (performanceSnapshot != null)
      {
        // The enumeration method is passed as the task body, and TaskCancelable.Yes lets the user
        // stop it before it finishes.
        UITaskExecutor.SingleThreaded.ExecuteTask("Total check", TaskCancelable.Yes,
          performanceSnapshot.EnumerateAllFunctions);
      }
    }
  }
}
