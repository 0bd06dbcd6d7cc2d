/*
 * Base for actions that open a help topic. A subclass passes its key to the internal constructor,
 * and Execute asks the context's HelpSystem to show that key as verbal help. Update always reports
 * the action as available.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.ActionsRevised;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Viewer.Actions 
{
  //  Actions _____________________________________________________

  public abstract class HelpAction : IExecutableAction 
  {
    readonly string myKey;

    internal HelpAction(string key) 
    {
      myKey=key;
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      context.GetComponent<HelpSystem>().ShowHelp(myKey, HelpSystem.HelpKind.Verbal);
    }
  }
}
