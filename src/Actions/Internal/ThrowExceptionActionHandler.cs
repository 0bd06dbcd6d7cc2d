/*
 * An internal action handler whose Update always enables it and whose Execute does nothing.
 * CreateItem<T> builds a pair from an exception type's name and an action. Running the action
 * creates and throws a T, catches it, and passes it to the logger, so an exception is recorded
 * without escaping.
 */
using System;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.Explorer.Common.MessageBox;
using JetBrains.UI.Explorer.Common.Window;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class ThrowExceptionActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
    }

    private Pair<string, Action> CreateItem<T>() where T : Exception, new()
    {
      return Pair.Of<string, Action>(typeof(T).Name, delegate()
                                                       {
                                                         try
                                                         {
                                                           // Activator.CreateInstance<T> relies on the new()
                                                           // constraint declared on CreateItem.
                                                           throw Activator.CreateInstance<T>();
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                           Logger.LogException(ex);
                                                         }
                                                       });
    }
  }
}
