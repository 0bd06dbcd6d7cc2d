/*
 * Lets the user compare the current performance snapshot with another one. Both Update and Execute
 * look up the ComparisonSnapshot component of the context's snapshot. Update enables the action
 * only when CanCompare is true, and Execute then starts the comparison.
 */
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.dotTrace.Viewer.Components;

namespace JetBrains.dotTrace.Viewer.Actions.DiffAction
{
  [Action("Compare Snapshots", Id = 132, Icon = typeof(DotTraceToolbarThemedIcons.CompareSnapshots))]
  public class CompareSnapshotsActionHandler : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, JetBrains.Application.UI.Actions.DelegateUpdate nextUpdate)
    {
      PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
      // With no snapshot in the context, the action is disabled before any component lookup.
      if (snapshot == null) return false;
      ComparisonSnapshot comparisonSnapshot = snapshot.ComponentContainer.GetComponent<ComparisonSnapshot>();
      return comparisonSnapshot.CanCompare();
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      // Execute looks the snapshot up again because the action system does not hand over Update's
      // result; a missing snapshot makes it return quietly.
      PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
      if (snapshot == null) return;
      ComparisonSnapshot comparisonSnapshot = snapshot.ComponentContainer.GetComponent<ComparisonSnapshot>();
      comparisonSnapshot.Compare();
    }
  }
}
