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
      return context.GetComponent<IUiManager.ITabManager>().Tabs.Any(tab => tab.CanBeClosed.Value);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IUiManager.ITabManager tabManager = context.GetComponent<IUiManager.ITabManager>();
      while (tabManager.Tabs.Any(tab => tab.CanBeClosed.Value))
        tabManager.Tabs.First(tab => tab.CanBeClosed.Value).Close();
    }
  }
}
