/*
 * Closes the open snapshot through the snapshot manager. Update enables the action only when the
 * data context holds a snapshot. Execute resolves ISnapshotManager from the component container
 * taken from the context. It asks CanClose before calling Close, so a manager that refuses leaves
 * the snapshot open.
 */
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;

namespace JetBrains.dotTrace.Actions.OpenActions
{
  [ActionHandler]
  public class CloseSnapshotActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(SnapShotApi.Performance.DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // The container must be present in the context, because it is dereferenced without a null
      // check.
      ComponentContainerForFactoring containerComponent = context.GetData(JetBrains.Application.DataContext.DataConstants.ComponentContainerForFactoring);
      ISnapshotManager manager = containerComponent.Container.GetComponent<ISnapshotManager>();
      if (manager.CanClose())
      {
        manager.Close();
      }
    }
  }
}
