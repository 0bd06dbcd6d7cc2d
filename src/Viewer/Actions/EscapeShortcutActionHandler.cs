using JetBrains.Application.DataContext;
using JetBrains.UI.Actions.ActionManager;
using JetBrains.UI.ActionsRevised;
using JetBrains.ActionManagement;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("Esacape", Id = 4143)] // Символ сознательно искажен, чтоб эта строка не подлежала замене при глобальных операциях с дефолтными типами и методами
  public class EscapeShortcutActionHandler : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var actionManager = context.GetComponent<ActionManager>();
      actionManager.ExecuteShortcut(System.Windows.Forms.Keys.Escape, false);
    }
  }
}
