/*
 * Serves as the base for the call-tree navigation actions. Each subclass passes the data-context
 * key of its own walker, and GetWalker resolves that walker per call. CheckCondition is the shared
 * availability test, and Update uses it unless a subclass overrides Update.
 */
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  public class NavigateGroup
  {
    /// <summary>
    /// Key under which the data context exposes this action's walker; it is set once by the
    /// subclass constructor.
    /// </summary>
    protected readonly DataConstant<ITreeNodeWalker> myWalkerKey;

    protected NavigateGroup(DataConstant<ITreeNodeWalker> walkerKey)
    {
      myWalkerKey = walkerKey;
    }

    protected ITreeNodeWalker GetWalker(IDataContext context)
    {
      return context.GetData(myWalkerKey);
    }

    protected bool CheckCondition(IDataContext context)
    {
      PerformanceSnapshot snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      // The ternary avoids dereferencing a missing snapshot; a snapshot without
      // SystemModulesSnapshotComponent also disables navigation.
      SystemModulesSnapshotComponent component = snapshot == null ? null : snapshot.ComponentContainer.TryGetComponent<SystemModulesSnapshotComponent>();
      ISnapshotView snapshotView = context.GetData(PerformanceDataConstants.SnapshotView);
      ITreeNodeWalker walker = GetWalker(context);

      // Passing this test guarantees a non-null walker with a focused node, which Execute in the
      // subclasses relies on. PlainView is always excluded.
      return component != null && snapshotView != null && !(snapshotView is SnapShotViews.Performance.PlainView.PlainView) && walker != null && walker.FocusedNode != null;
    }

    public virtual bool Update(IDataContext context, Application.UI.Actions.ActionPresentation presentation, Application.UI.Actions.DelegateUpdate nextUpdate)
    {
      return CheckCondition(context);
    }
  }
}
