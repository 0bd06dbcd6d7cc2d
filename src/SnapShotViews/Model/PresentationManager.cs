using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotViews.Performance;

namespace JetBrains.dotTrace.SnapShotViews.Model.PresentationManager
{
  public interface IPresentationManager
  {
    /// <summary>Has the active view show its nodes anew, after what they show changed.</summary>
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

    public void OnPresentationChanged()
    {
      var view = Lifetimes.Using(lifetime => myDataContexts.CreateOnActiveControl(lifetime).GetData(PerformanceDataConstants.SnapshotView)) as CallTreeView;
      if (view != null) view.Refresh();
    }
  }
}
