/*
 * Save actions for the snapshot that the snapshot manager marks as current. The base handler is
 * enabled whenever a current snapshot exists and passes it to the manager's SaveSnapshot. The
 * derived handler keeps that check and sets the menu text to "Save Snapshot", adding an ellipsis
 * while the snapshot is still in temporary storage.
 */
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class SaveSnapshotBaseActionHandler : IActionHandler
  {
    #region Implementation of IActionHandler
    public virtual bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      ISnapshot snapshot = Shell.Instance.GetComponent<ISnapshotManager>().CurrentSnapshot.Value;
      return snapshot != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // The snapshot is read again instead of reused from Update, so the one saved is whatever is
      // current when the action runs.
      ISnapshot snapshot = Shell.Instance.GetComponent<ISnapshotManager>().CurrentSnapshot.Value;
      Shell.Instance.GetComponent<ISnapshotManager>().SaveSnapshot(snapshot);
    }

    #endregion
  }

  [ActionHandler]
  public class SaveSnapshotActionHandler : SaveSnapshotBaseActionHandler
  {
    #region Overriden members of SaveSnapshotBaseActionHandler

    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      bool result = base.Update(context, presentation, nextUpdate);
      if (result)
      {
        ISnapshot snapshot = Shell.Instance.GetComponent<ISnapshotManager>().CurrentSnapshot.Value;
        // Reached only after base.Update found a current snapshot, which is read again here to
        // decide on the ellipsis.
        presentation.Text = "Save Snapshot" + (snapshot.IsTemporaryStorage ? "..." : string.Empty);
      }
      return result;
    }

    #endregion
  }
}
