/*
 * Opens a new call-tree tab rooted at a multi-root built from the focused node and the current
 * root. Update reads the snapshot, the focused node and the root provider from the data context.
 * It enables the action only when all three are present, the current root is not already a
 * MultirootNode, and the snapshot's ITabRootBuilder says it can build such a root. Execute repeats
 * most of these checks, builds the root, and hands it to the snapshot's PerformanceTabTracker.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.dotTrace.ViewingServices;
using DataConstants = JetBrains.dotTrace.SnapShotApi.Performance.DataConstants;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions
{
  [ActionHandler]
  public class OpenNewMultirootPublicFunctionsTabActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      PerformanceSnapshot snapshot = (PerformanceSnapshot)context.GetData(DataConstants.Snapshot);
      AbstractTreeNode focusedNode = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      IRootNodeProvider rootNodeProvider = context.GetData(Model.DataConstants.RootNodeProvider);
      if (snapshot != null && focusedNode != null && rootNodeProvider != null)
      {
        ITabRootBuilder factory = snapshot.ComponentContainer.GetComponent<ITabRootBuilder>();
        // Rejecting a root that is already a MultirootNode means a multi-root tab cannot be opened
        // from inside another multi-root tab.
        return !(rootNodeProvider.Root is MultirootNode) && factory.CanCreateMultirootTabRoot(focusedNode.Data, rootNodeProvider.Root);
      }
      return false;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      PerformanceSnapshot snapshot = (PerformanceSnapshot)context.GetData(DataConstants.Snapshot);
      AbstractTreeNode focusedNode = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      // The snapshot is used here without a null check, so Execute expects the non-null snapshot
      // that Update required.
      PerformanceTabTracker manager = snapshot.ComponentContainer.GetComponent<PerformanceTabTracker>();
      IRootNodeProvider rootNodeProvider = context.GetData(Model.DataConstants.RootNodeProvider);
      ITabRootBuilder factory = snapshot.ComponentContainer.GetComponent<ITabRootBuilder>();
      ICallTreeNode<IMeasureNode> data = focusedNode != null ? focusedNode.Data : null;
      if (data != null && rootNodeProvider != null && factory.CanCreateMultirootTabRoot(data, rootNodeProvider.Root))
      {
        ITabRoot root = factory.CreateMultirootTabRoot(data, rootNodeProvider.Root);
        // If the builder returns null, no tab is opened.
        if (root != null)
        {
          manager.CreateTab(root, ViewType.CallTree);
        }
      }
    }
  }
}
