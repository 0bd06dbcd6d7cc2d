/*
 * Enables and runs the snapshot comparison command. Update offers it only when the snapshot's
 * performance tab manager has an active view whose root has a root node and is neither a
 * multi-functional nor a diff tab root. Execute hands the current snapshot to the snapshot's
 * comparison component.
 */
using JetBrains.Application.DataContext;
using JetBrains.ActionManagement;
using JetBrains.Application.Components;
using JetBrains.Application;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.Components;


namespace JetBrains.dotTrace.Actions.DiffAction
{
  [ActionHandler]
  public class CompareSnapshotsActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      var snapshot = view == null ? null :view.Snapshot;
      var manager = snapshot == null ? null : snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
      // Each null check short-circuits, so a missing view, snapshot, manager or active view
      // disables the command instead of throwing.
      return manager != null && manager.ActiveView != null && manager.ActiveView.Root.RootNode != null &&
        !(manager.ActiveView.Root is MultiFunctionalTabRoot) &&
        !(manager.ActiveView.Root is DiffTabRoot);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      // Execute repeats none of Update's checks and reads the view and snapshot directly.
      var snapshot = view.Snapshot;
      var comparison = snapshot.ComponentContainer.GetComponent<ComparisonSnapshot>();
      comparison.Compare(snapshot);
    }
  }
}
