/*
 * Action handler that saves a copy of the current snapshot through
 * ISnapshotManager.SaveSnapshotAs. It is enabled only when the base save handler allows it and the
 * snapshot is not flagged as unsaved.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;

namespace JetBrains.dotTrace.Actions.OpenActions
{
  [ActionHandler]
  public class SaveSnapshotCopyActionHandler : SaveSnapshotBaseActionHandler
  {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var snapshot = context.GetData(DataConstants.Snapshot);
      // The && short-circuits, so IsNotSaved is read only after the base check has passed.
      return base.Update(context, presentation, nextUpdate) && !snapshot.IsNotSaved;
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var snapshot = context.GetData(DataConstants.Snapshot);
      var manager = context.GetComponent<ISnapshotManager>();
      // The snapshot is passed unchanged; choosing the destination is left to SaveSnapshotAs.
      manager.SaveSnapshotAs(snapshot);
    }
  }
}
