/*
 * Clears every gain adjustment held by the current snapshot's GainManager. Update enables the
 * action only while a snapshot is in the data context. Execute reads the snapshot again and looks
 * up the manager in that snapshot's own component container, so only this snapshot's adjustments
 * are removed.
 */
using JetBrains.Application.Components;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Flush Adjustments", Id = 5757)]
	[InternalAction()]
	public class FlushAdjustmentsActionHandler : IExecutableAction
	{
        public bool Update(JetBrains.Application.DataContext.IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
		    return context.GetData(DataConstants.Snapshot) != null;
		}
		
        public void Execute(JetBrains.Application.DataContext.IDataContext context, DelegateExecute nextExecute)
        {
            PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
            GainManager manager = snapshot.ComponentContainer.TryGetComponent<GainManager>();
            manager.RemoveAllGains();
        }
    }
}
