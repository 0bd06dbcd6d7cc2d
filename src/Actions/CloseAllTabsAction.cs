/*
 * Closes every closable tab except the active one; Update enables the action only when at least
 * one such tab exists.
 */
using System.Linq;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using IUiManager = JetBrains.dotTrace.SnapShotViews.Model.IUiManager;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler("TabCloseAllButThis")]
  internal class CloseAllTabsAction : IActionHandler
  {
    public bool Update(
      IDataContext context,
      ActionPresentation presentation,
      DelegateUpdate nextUpdate)
    {
      IUiManager.ITabManager tabManager = context.GetComponent<IUiManager.ITabManager>();
      // True only if some tab other than the active one reports CanBeClosed.
      return tabManager.Tabs.Any(tab => tab != tabManager.ActiveTab.Value && tab.CanBeClosed.Value);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IUiManager.ITabManager tabManager = context.GetComponent<IUiManager.ITabManager>();
      // The active tab is captured once before closing starts, so it stays the tab that is kept
      // throughout the loop.
      IUiManager.ITab thisTab = tabManager.ActiveTab.Value;
      // Tabs is queried again on each pass and one tab is closed at a time, so the collection is
      // never enumerated while Close changes it.
      while (tabManager.Tabs.Any(tab => tab != thisTab && tab.CanBeClosed.Value))
        tabManager.Tabs.First(tab => tab != thisTab && tab.CanBeClosed.Value).Close();
    }
  }
}
