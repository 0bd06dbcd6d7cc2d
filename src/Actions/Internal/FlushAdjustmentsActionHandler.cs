/*
 * Removes every gain held by the current snapshot's GainManager; the action is enabled whenever
 * the data context holds a snapshot.
 */
using JetBrains.ActionManagement;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.Application.DataContext;
using JetBrains.Application.Components;
using DataConstants = JetBrains.dotTrace.SnapShotApi.Performance.DataConstants;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class FlushAdjustmentsActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var snapshot = context.GetData(DataConstants.Snapshot);
      // The GainManager is looked up in the snapshot's component container rather than in the data
      // context.
      var gainManager = snapshot.ComponentContainer.TryGetComponent<GainManager>();
      gainManager.RemoveAllGains();
    }
  }
}
