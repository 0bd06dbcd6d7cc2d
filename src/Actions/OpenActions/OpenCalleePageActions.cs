using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.dotTrace.ViewingServices.MultiView;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions.OpenActions
{
  [ActionHandler]
  public class OpenSpecialActionHandler : OpenCalleePageActionBase
  {
    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
    }

    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return Update(context, false);
    }
  }

  [ActionHandler]
  public class OpenNewTabActionHandler : OpenCalleePageActionBase
  {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return Update(context, false);
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      Execute(false, context);
    }
  }

  [ActionHandler]
  public class OpenNewTabMergedActionHandler : OpenCalleePageActionBase
  {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return Update(context, true);
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      Execute(true, context);
    }
  }

  public abstract class OpenCalleePageActionBase : IActionHandler
  {
    public abstract bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);
    public abstract void Execute(IDataContext context, DelegateExecute nextExecute);

    protected bool Update(IDataContext context, bool merge)
    {
      PerformanceSnapshot snapshot = (PerformanceSnapshot) context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      IRootNodeProvider rootProvider = context.GetData(SnapShotViews.Model.DataConstants.RootNodeProvider);
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      ICallTreeNode<IMeasureNode> nodeData = rootProvider == null ? null : rootProvider.Root;

      if (snapshot != null && node != null && nodeData != null)
      {
        PerformanceTabManager performanceTabManager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
        CallTreeNodeTabFactory factory = performanceTabManager.GetFactory<CallTreeNodeTabFactory>();
        var data = node.Data as ICallTreeNode<IMeasureNode>;
        return factory.CanCreateRoot(data, nodeData);
      }

      return false;
    }

    protected static void Execute(bool merged, [NotNull] IDataContext context)
    {
      PerformanceSnapshot snapshot = (PerformanceSnapshot)context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      PerformanceTabManager performanceTabManager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
      CallTreeNodeTabFactory factory = performanceTabManager.GetFactory<CallTreeNodeTabFactory>();
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      IRootNodeProvider rootProvider = context.GetData(SnapShotViews.Model.DataConstants.RootNodeProvider);
      ICallTreeNode<IMeasureNode> nodeData = rootProvider == null ? null : rootProvider.Root;
      var data = (ICallTreeNode<IMeasureNode>)node?.Data;

      if (data == null || nodeData == null || !factory.CanCreateRoot(data, nodeData)) return;

      if (nodeData is MultirootNode)
      {
        merged = false;
      }

      ISnapshotView view = context.GetData(PerformanceDataConstants.SnapshotView);
      var tabRoot = factory.CreateRoot(data, nodeData, view, merged);

      if (tabRoot != null)
      {
        performanceTabManager.CreateTab(tabRoot);

        ActivityTrackingManagerHelper.TrackRunAction("OpenNewTabAction", merged ? "merged" : "");
      }
    }
  }
}
