/*
 * Cycles forward through the open tabs. Update enables the action only when more than one tab is
 * open. Execute activates the tab after the active one and wraps from the last tab back to the
 * first.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class SelectNextTabActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      ITabManager tabManager = context.GetComponent<ITabManager>();
      return tabManager.Tabs.Count > 1;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ITabManager tabManager = context.GetComponent<ITabManager>();

      int selectedIndex = tabManager.Tabs.IndexOf(tabManager.ActiveTab.Value);
      // For example, with 3 tabs and index 2 active, the test 2 < 2 fails, so tab 0 becomes
      // active.
      tabManager.ActiveTab.Value = (selectedIndex < tabManager.Tabs.Count - 1)
                                     ? tabManager.Tabs[selectedIndex + 1]
                                     : tabManager.Tabs[0];
    }
  }
}
