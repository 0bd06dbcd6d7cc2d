/*
 * Action that collapses or uncollapses the callees of the focused node in a plain view or a diff
 * plain view, and switches its menu text to match. Update makes the action visible for those views
 * when the focused node has data. It enables the action only when the node is not a group node and
 * its grandparent does not count as a root. Execute asks the view whether the node data is
 * collapsed and then calls the opposite operation.
 */
using JetBrains.ActionManagement;
using JetBrains.dotTrace.Actions.OpenActions;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView.DiffView;
using JetBrains.dotTrace.SnapShotViews.Performance.Views;
using JetBrains.dotTrace.TreeModelApi.TreeControl;
using JetBrains.UI.CommonDialogs;
using JetBrains.UI.Components.TreeView;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions.Folding
{
  [ActionHandler]
  public class FoldCalleesActionHandler : ViewSensitiveActionBase
  {
    #region Overrides of ViewSensitiveActionBase

    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      // Visible unless the current view differs from both PlainView and DiffPlainView, and only
      // for a focused node that carries data.
      presentation.Visible = (!IsCurrentViewDiffersFrom(context, typeof(PlainView)) ||
                              !IsCurrentViewDiffersFrom(context, typeof(DiffPlainView))) && node != null &&
                             node.Data != null;
      AbstractTreeNode parentsParent = presentation.Visible && node.Parent != null && node.Parent.Parent != null
                                         ? node.Parent.Parent
                                         : null;
      // Because && binds tighter than ||, the grandparent counts as a root either when it has no
      // parent and the node's parent is not a group node, or when the grandparent itself holds a
      // group node. For example, a node two levels below a group node cannot be folded.
      bool isParentsParentRoot = parentsParent != null && (parentsParent.Parent == null &&
                                 !(node.Parent.Data is GroupNode) || parentsParent.Data is GroupNode);
      bool nodeIsRoot = presentation.Visible && node.Data is GroupNode;
      bool canFold = !isParentsParentRoot && !nodeIsRoot;

      if (presentation.Visible)
      {
        if (canFold)
        {
          var actor = CurrentView<PlainView>(context);
          // The text names the next step: data that is not collapsed yet offers "Collapse
          // Callees".
          bool collapsed = !actor.IsCollapsedNode(node.Data);
          presentation.Text = collapsed ? "Collapse Callees" : "Uncollapse Callees";
        }
      }

      return presentation.Visible && canFold;
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var actor = (PlainView) context.GetData(PerformanceDataConstants.SnapshotView);
      AbstractTreeNode treeNode = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      if (treeNode != null && actor != null)
      {
        if (!actor.IsCollapsedNode(treeNode.Data))
        {
          actor.CollapseNodeData(treeNode.Data);
          // Returning here keeps the same call from uncollapsing the node right after collapsing
          // it.
          return;
        }

        actor.UnCollapseNodeData(treeNode.Data);
      }
    }

    #endregion
  }
}
