/*
 * Toggles whether the focused node's callees are collapsed in a plain view or a diff plain view.
 * Update shows the command only for a focused node with data at an allowed depth, and labels it
 * from the node's current collapsed state. Execute asks the view to collapse or uncollapse that
 * node's data.
 */
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.Actions.OpenActions;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView.DiffView;
using JetBrains.dotTrace.TreeModelApi;

#nullable enable

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions.Folding
{
  [Action("Collapse Callees")]
  public class FoldCalleesInPlainViewActionHandler : ViewSensitiveActionBase
  {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);

      // True only when the current view's runtime type is exactly PlainView or exactly
      // DiffPlainView; subclasses of either do not match.
      presentation.Visible =
        (!IsCurrentViewDiffersFrom(context, typeof(PlainView.PlainView)) ||
         !IsCurrentViewDiffersFrom(context, typeof(DiffPlainView))) &&
        node != null && node.Data != null;
      var grandParent = presentation.Visible && node.Parent?.Parent != null ? node.Parent.Parent : null;
      // A node is rejected when its grandparent is the top of the tree and its parent is not a
      // group node, or when its grandparent is a group node.
      var is2LevelUnder = grandParent != null &&
                          (grandParent.Parent == null && !(node.Parent.Data is GroupNode) ||
                           grandParent.Data is GroupNode);
      // Group nodes themselves are rejected as well.
      var is2LevelOver = presentation.Visible && node.Data is GroupNode;
      var isGoodLevel = !is2LevelUnder && !is2LevelOver;

      if (presentation.Visible && isGoodLevel)
      {
        var view = CurrentView<PlainView.PlainView>(context);
        var isCollapsed = view.IsCollapsedNode(node.Data);

        // The label reflects the state Execute will reverse, so "Uncollapse Callees" appears for a
        // node that is already collapsed.
        presentation.Text = isCollapsed ? "Uncollapse Callees" : "Collapse Callees";
      }

      return presentation.Visible && isGoodLevel;
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var view = (PlainView.PlainView) context.GetData(PerformanceDataConstants.SnapshotView);
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      if (node != null && view != null)
      {
        // The focused node's current state picks the direction, so repeated runs alternate between
        // collapsing and uncollapsing.
        if (!view.IsCollapsedNode(node.Data))
          view.CollapseNodeData(node.Data);
        else
          view.UnCollapseNodeData(node.Data);
      }
    }
  }
}
