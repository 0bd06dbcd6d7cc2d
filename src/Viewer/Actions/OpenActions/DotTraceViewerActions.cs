/*
 * Handles the viewer's Exit, Export Snapshot and Close Snapshot actions. Each handler's Update
 * decides whether the action is enabled from the data context, and its Execute carries out the
 * action through a shell component.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.Environment;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;


namespace JetBrains.dotTrace.Viewer.Actions.OpenActions
{
  [Action(
    "Exit",
    Id = 3337,
    VsShortcuts = new[] { "Alt+F4" },
    IdeaShortcuts = new[] { "Alt+F4" })]
  public class CloseProfilerActionHandler : IExecutableAction
  {
    // Always returns true, so Exit is enabled in every context.
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }
    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // Asks the application to shut down with an Ok status, not an error status.
      context.GetComponent<ApplicationShutdownRequests>().ShutdownRequested(ApplicationShutdownRequests.ShutdownErrorStatus.Ok);
    }
  }


  [Action(
    "Export Snapshot...",
    Id = 7850,
    VsShortcuts = new[] { "Control+S" },
    IdeaShortcuts = new[] { "Control+S" },
    Icon = typeof(DotTraceToolbarThemedIcons.SaveSnapshot))]
  public class ExportSnapshotActionHandler : IExecutableAction
  {
    public virtual bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
      // Enabled only when a snapshot is present and its validator reports it valid. The "== true"
      // makes a missing validator count as invalid.
      return snapshot != null && snapshot.ComponentContainer.TryGetComponent<ISnapshotStructureValidator>()?.IsSnapshotValid == true;
    }

    public virtual void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // Execute does not check the snapshot again, so it depends on Update having enabled the
      // action only when a snapshot exists.
      PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
      ISnapshotManager manager = context.GetComponent<ISnapshotManager>();
      manager.SaveSnapshotAs(snapshot);
    }
  }


  [JetBrains.Application.UI.ActionsRevised.Menu.Action(
    "Close Snapshot",
    Id = 131)]
  public class CloseSnapshotActionHandler : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Enabled whenever the context holds a snapshot, valid or not.
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ISnapshotManager snapshotManager = context.GetComponent<ISnapshotManager>();
      // When the manager refuses to close, the action does nothing.
      if (snapshotManager.CanClose())
        snapshotManager.Close();
    }
  }
}
