/*
 * A checkable action flips the zero-percent call filter and reports the change as a usage action.
 */
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.DataContext;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.Src.Viewer.Images;

namespace JetBrains.dotTrace.Viewer.Actions
{
    [Application.UI.ActionsRevised.Menu.Action("Show &Calls Consuming 0%", Id = 6902, Icon = typeof(DotTraceToolbarThemedIcons.ShowHideZeroPercent))]
    public class ShowHideZeroPercentActionHandler : ICheckableAction
    {
        /// <summary>
        /// Returns whether the action is enabled, which is only when the current snapshot view is a
        /// call-tree view.
        /// </summary>
        public bool Update(Application.DataContext.IDataContext context, CheckedActionPresentation presentation)
        {
            var view = context.GetData(dotTrace.SnapShotViews.Performance.PerformanceDataConstants.SnapshotView);
            var act = view is dotTrace.SnapShotViews.Performance.TreeViews.CallTreeViewBase;
            IFiltersManager mgr = context.GetComponent<IFiltersManager>();
            // Checked means zero-percent calls are shown, that is, the filter is off; outside a
            // call tree the box always reads as checked. Example: with the filter on in a call
            // tree, Checked is false and enabled is true; in any other view, Checked is true and
            // enabled is false.
            presentation.Checked = !mgr.FilterZeroPercent.Value || !act;
            return act;
        }

        public void Execute(Application.DataContext.IDataContext context)
        {
            IFiltersManager mgr = context.GetComponent<IFiltersManager>();
            // The flipped value is computed once and used for both the filter and the report, so
            // the reported text is the filter's new state: True means zero-percent calls are now
            // hidden.
            bool val = !mgr.FilterZeroPercent.Value;
            mgr.FilterZeroPercent.SetValue(val);

            // Without a component container in the context, the filter still changes; only the
            // report is skipped.
            var ccontainer = context.GetData(Application.DataContext.ApplicationDataConstants.ComponentContainerForFactoring);
            if(ccontainer != null)
              ActivityTrackingManagerHelper.TrackRunAction(ccontainer, "FilterZeroPercent", val.ToString());
        }
    }
}
