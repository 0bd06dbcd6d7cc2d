/*
 * Redraws call tree views when the system modules option changes or when a caller asks. The
 * snapshot comes from a data context built on the active control, and that snapshot's tab tracker
 * lists the tabs to walk.
 */
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;

namespace JetBrains.dotTrace.SnapShotViews.Model.PresentationManager
{
  public interface IPresentationManager
  {
    /// <summary>Has the views show their nodes anew, after what they show changed.</summary>
    void OnPresentationChanged();
  }

  [ShellComponent]
  public class PresentationManager : IPresentationManager
  {
    private readonly DataContexts myDataContexts;

    public PresentationManager(DataContexts dataContexts, SystemModulesOptionsManager.SystemModulesOptionsManager systemModules)
    {
      myDataContexts = dataContexts;
      systemModules.Changed += OnPresentationChanged;
    }

    /// <summary>Has the call tree views of the current snapshot's tabs show their nodes anew.</summary>
    public void OnPresentationChanged()
    {
      // The context lives only for this lookup, because its lifetime ends when Using returns.
      var snapshot = Lifetimes.Using(lifetime => myDataContexts.CreateOnActiveControl(lifetime).GetData(SnapShotApi.Performance.DataConstants.Snapshot));
      var tabs = snapshot == null ? null : snapshot.ComponentContainer.TryGetComponent<PerformanceTabTracker>();
      // The method does nothing when no snapshot is active or the snapshot has no tab tracker.
      if (tabs == null) return;
      foreach (var tab in tabs.PerformanceTabs)
      {
        // A tab is redrawn only when its active view is a call tree view; tabs with another view
        // or no active tab are skipped.
        var view = tab.ActiveTab.Value == null ? null : tab.ActiveTab.Value.View as CallTreeView;
        if (view != null) view.UpdateTree();
      }
    }
  }
}
