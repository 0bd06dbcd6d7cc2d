using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions
{
  /// <summary>Hides the calls of the focused function from the call trees, as the 0% filter hides calls; checked while
  /// a function is filtered, when it shows them again.</summary>
  [Action("Add Filter for Node")]
  public class AddFilterForNodeActionHandler : ICheckableAction
  {
    public bool Update(IDataContext context, CheckedActionPresentation presentation)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      var node = context.GetData(Model.DataConstants.CallStackNodeProvider);
      presentation.Checked = context.GetComponent<IFiltersManager>().FilteredFunction.Value.IsProcessable();
      return view is TreeViews.CallTreeViewBase && (presentation.Checked || node != null && NodeLogic.FId(node).IsProcessable());
    }

    public void Execute(IDataContext context)
    {
      var filter = context.GetComponent<IFiltersManager>().FilteredFunction;
      filter.Value = filter.Value.IsProcessable() ? new SnapShotApi.Performance.FunctionId() : NodeLogic.FId(context.GetData(Model.DataConstants.CallStackNodeProvider));
    }
  }
}
