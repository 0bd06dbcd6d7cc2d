/*
 * Toggles a folding strategy on the focused call-tree node's subtree. Update and Execute pick the
 * strategy the same way from the context's fold strategy container: the first that can fold the
 * node but cannot unfold it, otherwise the first that can unfold it. Update puts that strategy's
 * name in the label, and Execute turns its folding-on or folding-off actor for the focused node.
 */
using System.Linq;
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.Actions.OpenActions;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TreeViews;
using JetBrains.dotTrace.TreeModelApi;

#nullable enable

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions.Folding
{
  [Action("Toggle Folding on a Subtree")]
  public class FoldSelectionActionHandler : ViewSensitiveActionBase
  {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      // Visibility depends only on a snapshot being present; whether the command is enabled
      // depends on a strategy applying.
      presentation.Visible = snapshot != null;

      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      if (node == null)
        return false;
      var strategyContainer = context.GetData(PerformanceDataConstants.FoldStrategyContainer);

      var strategy = StrategyExists(node.Data, strategyContainer);

      if (strategy != null)
      {
        presentation.Text = $"Toggle {strategy.Name} on a Subtree";
      }

      return strategy != null;
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);

      var container = context.GetData(PerformanceDataConstants.FoldStrategyContainer);
      if (node?.Data != null && container != null)
      {
        var treeNode = node.Data;
        // A strategy that can fold the node and cannot unfold it gets folded, and the first such
        // match ends Execute.
        foreach (var strategy in container.Strategies().Where(strategy => strategy.CanBeFolded(treeNode)))
        {
          if (!strategy.CanBeUnfolded(treeNode))
          {
            strategy.FoldingOnActor.Turn(node);
            return;
          }
        }
        // Otherwise the first strategy able to unfold the node is turned off; the body returns on
        // its first item, so at most one strategy acts.
        foreach (var strategy in container.Strategies().Where(strategy => strategy.CanBeUnfolded(treeNode)))
        {
          strategy.FoldingOffActor.Turn(node);
          return;
        }
      }
    }

    /// <summary>
    /// Returns null for a missing node or container, or when no strategy applies, which disables
    /// the command in Update.
    /// </summary>
    private static IFoldingStrategy StrategyExists(ICallTreeNode<IMeasureNode> node,
      IFoldStrategyContainer view)
    {
      if (node == null || view == null)
        return null;

      var strategy = view.Strategies().FirstOrDefault(strategy => strategy.CanBeFolded(node) &&
                                                                  !strategy.CanBeUnfolded(node));
      if (strategy == null)
        strategy = view.Strategies().FirstOrDefault(strategy => strategy.CanBeUnfolded(node));
      return strategy;
    }
  }
}
