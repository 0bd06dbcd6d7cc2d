/*
 * Toggles the global filter that hides zero-percent nodes, shown as a checked menu item that is
 * enabled only for call-tree views. Execute flips the IFiltersManager setting and records the new
 * value through activity tracking.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TreeViews;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class ShowHideZeroPercentActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);

      var isCallTreeView = view is CallTreeViewBase;

      if (!(presentation is CheckedActionPresentation checkedPresentation))
        return false;
      var manager = context.GetComponent<IFiltersManager>();
      // Checked means zero-percent nodes are shown: it is true when the filter is off, and also
      // whenever the view is not a call tree.
      checkedPresentation.Checked = !manager.FilterZeroPercent.Value || !isCallTreeView;
      return isCallTreeView;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var manager = context.GetComponent<IFiltersManager>();
      var filterZeroPercent = !manager.FilterZeroPercent.Value;
      manager.FilterZeroPercent.SetValue(filterZeroPercent);
      ActivityTrackingManagerHelper.TrackRunAction("FilterZeroPercent", filterZeroPercent.ToString());
    }
  }
}
