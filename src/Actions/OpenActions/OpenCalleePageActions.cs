/*
 * Handlers that open the focused call-tree node in a new performance tab, either plain or merged.
 * Each concrete handler calls the shared Update and Execute of OpenCalleePageActionBase with its
 * own merge flag. Both methods read the snapshot, the root node provider and the focused node from
 * the data context. They then ask the snapshot's ITabRootBuilder whether a tab root can be built
 * for the node's data. Execute builds that tab root, hands it to PerformanceTabTracker as a
 * call-tree tab and records the action for activity tracking.
 */
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions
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
      // A direct cast throws if the snapshot entry is not a PerformanceSnapshot; a null entry
      // stays null and turns the action off below.
      PerformanceSnapshot snapshot = (PerformanceSnapshot) context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      IRootNodeProvider rootProvider = context.GetData(SnapShotViews.Model.DataConstants.RootNodeProvider);
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      // A missing provider yields a null root, which also makes Update return false.
      ICallTreeNode<IMeasureNode> rootNode = rootProvider == null ? null : rootProvider.Root;

      if (snapshot != null && node != null && rootNode != null)
      {
        ITabRootBuilder factory = snapshot.ComponentContainer.GetComponent<ITabRootBuilder>();
        var data = node.Data;
        // Availability depends only on the builder's answer for the focused node's data.
        return factory.CanCreateCallTreeNodeTabRoot(data);
      }

      return false;
    }

    protected static void Execute(bool merged, [NotNull] IDataContext context)
    {
      PerformanceSnapshot snapshot = (PerformanceSnapshot)context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      // Relies on the snapshot being present, as Update requires, because components are resolved
      // from it before any check.
      PerformanceTabTracker tabTracker = snapshot.ComponentContainer.GetComponent<PerformanceTabTracker>();
      ITabRootBuilder factory = snapshot.ComponentContainer.GetComponent<ITabRootBuilder>();
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      IRootNodeProvider rootProvider = context.GetData(SnapShotViews.Model.DataConstants.RootNodeProvider);
      ICallTreeNode<IMeasureNode> rootNode = rootProvider == null ? null : rootProvider.Root;
      var data = node?.Data;

      // Repeats Update's conditions; a null focused node also ends here, because the
      // null-conditional access leaves data null.
      if (data == null || rootNode == null || !factory.CanCreateCallTreeNodeTabRoot(data)) return;

      // A MultirootNode root forces a non-merged tab, so the merged handler behaves like the plain
      // one for such a tree.
      if (rootNode is MultirootNode)
      {
        merged = false;
      }

      ISnapshotView view = context.GetData(PerformanceDataConstants.SnapshotView);
      // The builder may return null, and then no tab opens and nothing is tracked.
      var tabRoot = factory.CreateCallTreeNodeTabRoot(data, rootNode, view, merged);

      if (tabRoot != null)
      {
        tabTracker.CreateTab(tabRoot, ViewType.CallTree);

        // Tracking uses the flag after the MultirootNode override, so a merged request on a
        // multi-root tree is recorded without the "merged" detail.
        ActivityTrackingManagerHelper.TrackRunAction(context.GetData(ApplicationDataConstants.ComponentContainerForFactoring), "OpenNewTabAction", merged ? "merged" : "");
      }
    }
  }
}
