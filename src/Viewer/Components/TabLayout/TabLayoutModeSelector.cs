/*
 * Derives the current tab layout mode from the snapshot manager's current snapshot, as a data
 * provider that follows snapshot changes. With no snapshot, or with a snapshot whose UI is not
 * ready yet, the mode is None. A ready snapshot gives SnapshotOpened unless its structure
 * validator reports that it is invalid.
 */
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Common.UI.Shell.Standalone.TabLayout;
using JetBrains.Common.Util.DataPipes;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotViews.Performance.UiLoadingStates;

namespace JetBrains.dotTrace.Viewer.Components.TabLayout
{
  [ShellComponent]
  public class TabLayoutModeSelector
  {
    private readonly IDataProvider<LayoutMode> myCurrentLayoutMode;

    public TabLayoutModeSelector(ISnapshotManager snapshotManager)
    {
      var currentSnapshot = snapshotManager.CurrentSnapshot.ToDataProvider();

      // UiReady comes from the snapshot's optional loading-stages component; the typed null is the
      // fallback passed to TransformSafe.
      var opened = currentSnapshot.
        TransformSafe(
          s => s.ComponentContainer.TryGetComponent<IUiLoadingStages>(), 
          (IUiLoadingStages)null).
        SelectSafe(
          s => s.UiReady);

      var snapshotValidator = currentSnapshot.
        TransformSafe(
          s => s.ComponentContainer.TryGetComponent<ISnapshotStructureValidator>(),
          (ISnapshotStructureValidator)null);

      myCurrentLayoutMode = opened.
        IfFalse(LayoutMode.None.AsDataProvider()).
        Else(snapshotValidator.
          Transform(v => v == null || v.IsSnapshotValid
            ? LayoutMode.SnapshotOpened
            : LayoutMode.InvalidSnapshot));
    }

    public IDataProvider<LayoutMode> CurrentLayoutMode
    {
      get { return myCurrentLayoutMode; }
    }
  }
}
