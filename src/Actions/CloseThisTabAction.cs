/*
 * Action handler that closes the active tab; it is enabled only when a tab is active and that tab
 * reports it can be closed.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler("TabCloseThis")]
  internal class CloseThisTabAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var tabManager = context.GetComponent<ITabManager>();
      return tabManager.ActiveTab.Value != null && tabManager.ActiveTab.Value.CanBeClosed.Value;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var tabManager = context.GetComponent<ITabManager>();
      // Relies on Update having found an active, closable tab; neither condition is checked again
      // here.
      tabManager.ActiveTab.Value.Close();
    }
  }
}
