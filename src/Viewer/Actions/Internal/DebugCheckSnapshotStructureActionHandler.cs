/*
 * Runs the snapshot's EnumerateAllFunctions as a cancelable single-threaded UI task titled "Total
 * check". Update enables the action only when a snapshot is in the data context, and Execute
 * checks again before starting. EnumerateAllFunctions is passed as a method group, so it runs only
 * inside the executor's task and not directly in Execute.
 */
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.Progress;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Check Snapshot Structure", Id = 6235)]
	[InternalAction()]
	public class DebugCheckSnapshotStructureActionHandler : IExecutableAction
	{
        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
		    return context.GetData(DataConstants.Snapshot) != null;
        }
		
        public void Execute(JetBrains.Application.DataContext.IDataContext context, DelegateExecute nextExecute)
        {
            PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
            if (snapshot != null)
            {
                UITaskExecutor executor = context.GetComponent<UITaskExecutor>();
                executor.SingleThreaded.ExecuteTask("Total check", TaskCancelable.Yes, snapshot.EnumerateAllFunctions);
            }
        }
    }
}
