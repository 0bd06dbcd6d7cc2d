/*
 * Holds, as a bool property, whether the snapshot's UI is ready, starting from whether the
 * performance tab tracker already has any tabs when this component is built.
 */
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;

namespace JetBrains.dotTrace.SnapShotViews.Performance.UiLoadingStates
{
  /// <summary>How far the snapshot's UI has loaded.</summary>
  public interface IUiLoadingStages
  {
    /// <summary>Whether the snapshot's tabs are shown.</summary>
    IProperty<bool> UiReady { get; }
  }

  [SnapshotComponent]
  public class UiLoadingStages : IUiLoadingStages
  {
    public UiLoadingStages(PerformanceTabTracker tabTracker)
    {
      // This is only the starting value; this class never sets it again.
      UiReady = new Property<bool>("UiReady", tabTracker.PerformanceTabs.Any());
    }

    public IProperty<bool> UiReady { get; private set; }
  }
}
