/*
 * Returns to the overview by opening ViewType.Overview in the first performance tab. Update
 * enables the action only when the tab manager holds more than one tab. Execute does nothing when
 * the context has no snapshot.
 */
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class Switch2OverviewActionHandler : IActionHandler
  {
    public bool Update([NotNull] IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var tabManager = context.GetComponent<ITabManager>();
      return tabManager.Tabs.Count > 1;
    }

    public void Execute([NotNull] IDataContext context, DelegateExecute nextExecute)
    {
      ISnapshot snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      if (snapshot != null)
      {
        PerformanceTabTracker tabTracker = snapshot.ComponentContainer.GetComponent<PerformanceTabTracker>();
        // Enumerable.First throws if PerformanceTabs is empty; the overview is opened in the first
        // tab the tracker lists.
        PerformanceTab overviewTab = System.Linq.Enumerable.First(tabTracker.PerformanceTabs);
        overviewTab.OpenView(ViewType.Overview);
      }
    }
  }
}
