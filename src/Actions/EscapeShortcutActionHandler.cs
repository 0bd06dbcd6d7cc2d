/*
 * Forwards both the enabled check and the execution to the action that the ActionManager has under
 * the "Escape" id, so this handler behaves as that action does in the same context.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class EscapeShortcutActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      ActionManager manager = context.GetComponent<ActionManager>();
      return manager.GetUpdatableAction("Escape").Update(context);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ActionManager manager = context.GetComponent<ActionManager>();
      manager.GetExecutableAction("Escape").Execute(context);
    }
  }
}
