using JetBrains.ActionManagement;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.Actions.OpenActions
{
  [ActionHandler]
  public class OpenNewMultirootPublicFunctionsTabActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      PerformanceSnapshot snapshot = (PerformanceSnapshot)context.GetData(DataConstants.Snapshot);
      AbstractTreeNode focusedNode = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      IRootNodeProvider rootNodeProvider = context.GetData(DataConstants.RootNodeProvider);
      if (snapshot != null && focusedNode != null && rootNodeProvider != null)
      {
        PerformanceTabManager tabManager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
        MultirootTabRootFactory factory = tabManager.GetFactory<MultirootTabRootFactory>();
        return !((object)rootNodeProvider.Root is MultirootNode) && factory.CanCreateRoot(focusedNode.Data, rootNodeProvider.Root);
      }
      return false;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      PerformanceSnapshot snapshot = (PerformanceSnapshot)context.GetData(DataConstants.Snapshot);
      AbstractTreeNode focusedNode = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      PerformanceTabManager manager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
      IRootNodeProvider rootNodeProvider = context.GetData(DataConstants.RootNodeProvider);
      MultirootTabRootFactory factory = manager.GetFactory<MultirootTabRootFactory>();
      ICallTreeNode<IMeasureNode> data = focusedNode != null ? focusedNode.Data : null;
      if (data != null && rootNodeProvider != null && factory.CanCreateRoot(data, rootNodeProvider.Root))
      {
        ITabRoot root = factory.CreateRoot(data, rootNodeProvider.Root);
        if (root != null)
        {
          manager.CreateTab(root);
        }
      }
    }
  }
}
