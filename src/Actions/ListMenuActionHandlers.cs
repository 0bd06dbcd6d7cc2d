/*
 * Action handlers that group the plain list view of a performance snapshot by class, namespace or
 * assembly, or clear that grouping. The menu handler is available only when a snapshot view exists
 * and the inherited view check finds the current view is a PlainView. The four grouping handlers
 * each pass GroupListByPredicate two delegates. One decides whether the menu item shows as
 * checked, and the other applies the grouping through the view's Groupper. Update and Execute each
 * read the SnapshotView from the data context again and do nothing when it is not a PlainView.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView;
using System;
using CheckedActionPresentation = JetBrains.Application.UI.Actions.CheckedActionPresentation;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListMenuActionHandler : OpenActions.ViewSensitiveActionBase
  {
    public override bool Update(IDataContext context, ActionPresentation presentation,
                                DelegateUpdate nextUpdate)
    {
      var lastView = context.GetData(PerformanceDataConstants.SnapshotView);
      // Both conditions must hold: a view must be present, and the inherited check must report
      // that the current view does not differ from PlainView.
      return lastView != null && !IsCurrentViewDiffersFrom(context, typeof(PlainView));
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
    }
  }

  // don't make them internal even if they are just handlers
  public abstract class GroupListByPredicate : IActionHandler
  {
    /// <summary>
    /// Reads the view's current grouping state; Update uses it to set the checked mark, so a
    /// handler shows checked when its grouping is active.
    /// </summary>
    private readonly Predicate<PlainView> isChecked;
    /// <summary>
    /// Changes the view's grouping; only Execute calls it, and only with a non-null PlainView.
    /// </summary>
    private readonly System.Action<PlainView> applyGrouping;

    protected GroupListByPredicate(Predicate<PlainView> isChecked, System.Action<PlainView> applyGrouping)
    {
      this.isChecked = isChecked;
      this.applyGrouping = applyGrouping;
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // The as-cast yields null for any view that is not a PlainView, so another view type makes
      // Update return false instead of throwing.
      var lastView = context.GetData(PerformanceDataConstants.SnapshotView) as PlainView;
      bool result = lastView != null;
      // The presentation is cast to CheckedActionPresentation without a type check, so it must be
      // of that type whenever a PlainView is present, or an InvalidCastException is thrown.
      if (result)
      {
        ((CheckedActionPresentation)presentation).Checked = isChecked(lastView);
      }
      return result;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var lastView = context.GetData(PerformanceDataConstants.SnapshotView) as PlainView;
      // Execute repeats Update's check, so a missing or non-plain view leaves the grouping
      // unchanged.
      if (lastView != null)
      {
        applyGrouping(lastView);
      }
    }
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListByClassActionHandler : GroupListByPredicate
  {
    public GroupListByClassActionHandler():base(view => view.IsGrouppedByClass, view => view.Groupper.GroupByClass()){}
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListByNamespaceActionHandler : GroupListByPredicate
  {
    public GroupListByNamespaceActionHandler():base(view => view.IsGrouppedByNamespace, view => view.Groupper.GroupByNamespace()){}
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListByAssemblyActionHandler : GroupListByPredicate
  {
    public GroupListByAssemblyActionHandler():base(view => view.IsGrouppedByAssembly, view => view.Groupper.GroupByAssembly()){}
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class UngroupListActionHandler : GroupListByPredicate
  {
    /// <summary>
    /// Ungroup shows checked only when none of the three grouping flags is set, so a list grouped
    /// by namespace leaves it unchecked.
    /// </summary>
    public UngroupListActionHandler():base(view => !view.IsGrouppedByClass && !view.IsGrouppedByNamespace && !view.IsGrouppedByAssembly, view => view.Groupper.ClearGrouping()){}
  }
}
