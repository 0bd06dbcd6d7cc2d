/*
 * Base for actions tied to the current snapshot view. By default it enables an action when the
 * context has both a root node provider and a snapshot view, and it gives subclasses helpers to
 * test and cast that view.
 */
using System;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;

#nullable enable

namespace JetBrains.dotTrace.Actions.OpenActions
{
  public abstract class ViewSensitiveActionBase : IActionHandler
  {
    public abstract void Execute(IDataContext context, DelegateExecute nextExecute);

    public virtual bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.RootNodeProvider) != null &&
        context.GetData(PerformanceDataConstants.SnapshotView) != null;
    }

    protected static bool IsCurrentViewDiffersFrom(IDataContext context, Type t)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      // Exact runtime types are compared, so a subclass of t counts as differing; a missing view
      // also counts as differing.
      return view == null || !view.GetType().Equals(t);
    }

    protected static T CurrentView<T>(IDataContext context)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      return (T) view;
    }
  }
}
