/*
 * Action that folds or unfolds the focused node through the folding strategies registered for the
 * current snapshot view. Update enables it when any strategy can fold or unfold the node's data.
 * Execute applies the first strategy that can fold the data, and only when none can, the first
 * that can unfold it, so folding wins when both are possible.
 */
using System.Linq;

using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.Folding;
using JetBrains.dotTrace.SnapShotViews.Performance.Views;
using JetBrains.dotTrace.TreeModelApi.TreeControl;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions.Folding
{
  [ActionHandler]
  public class FoldRecursionActionHandler : IActionHandler
  {
    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      ISnapshotView actor = context.GetData(PerformanceDataConstants.SnapshotView);

      if (node != null && node.Data != null && actor != null)
      {
        var treeNode = node.Data;

        // The view is cast to IView<ICallTreeNode<IMeasureNode>> to look up its strategies, and a
        // view that does not implement that interface throws InvalidCastException.
        var strategies = FoldingRepository.Strategies((IView<ICallTreeNode<IMeasureNode>>) actor);
        foreach (var strategy in strategies)
        {
          if (strategy.CanBeFolded(treeNode) || strategy.CanBeUnfolded(treeNode))
            return true;
        }
      }

      return false;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      ISnapshotView actor = context.GetData(PerformanceDataConstants.SnapshotView);

      if (node != null && node.Data != null && actor != null)
      {
        var treeNode = node.Data;

        var strategies = FoldingRepository.Strategies((IView<ICallTreeNode<IMeasureNode>>) actor);
        // Each loop returns after its first match, so at most one strategy acts per execution.
        // Turn receives the tree node itself, not only its data.
        foreach (var strategy in strategies.Where(strategy => strategy.CanBeFolded(treeNode)))
        {
          strategy.FoldingOnActor.Turn(node);
          return;
        }

        // Reached only when no strategy could fold the data, and the strategies are enumerated
        // again.
        foreach (var strategy in strategies.Where(strategy => strategy.CanBeUnfolded(treeNode)))
        {
          strategy.FoldingOffActor.Turn(node);
          return;
        }
      }
    }

    #endregion
  }
}
