/*
 * Saves the current performance snapshot through the snapshot manager. The base handler is
 * available only when the context holds a snapshot whose component container provides an
 * ISnapshotStructureValidator that reports the snapshot valid. SaveSnapshotActionHandler adds the
 * condition that the snapshot is not yet saved and sets the menu text.
 */
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.SnapshotsManagement;

namespace JetBrains.dotTrace.Actions.OpenActions
{
  [ActionHandler]
  public class SaveSnapshotActionHandler : SaveSnapshotBaseActionHandler
  {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      bool result = base.Update(context, presentation, nextUpdate);
      if (result)
      {
        var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
        // Once the snapshot is saved the action becomes unavailable, so the "..." suffix on the
        // text appears only while the item is enabled.
        result = snapshot.IsNotSaved;
        presentation.Text = "Save Snapshot" + (snapshot.IsNotSaved ? "..." : string.Empty);
      }
      return result;
    }
  }

  [ActionHandler]
  public class SaveSnapshotBaseActionHandler : IActionHandler
  {
    public virtual bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      if (snapshot == null) return false;

      // TryGetComponent allows the validator to be absent, which disables saving instead of
      // throwing.
      ISnapshotStructureValidator validator = snapshot.ComponentContainer.TryGetComponent<ISnapshotStructureValidator>();
      return validator != null && validator.IsSnapshotValid;
    }

    public virtual void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // Execute does not repeat Update's checks and passes the snapshot from the context directly
      // to the manager.
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      var snapshotManager = context.GetComponent<ISnapshotManager>();
      snapshotManager.SaveSnapshot(snapshot);
    }

  }
}
