/*
 * Internal action registered as "Throw Exception". Update always returns true and Execute does
 * nothing itself. CreateItem builds a named entry for a given exception type.
 */
using System;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.UI.ActionsRevised;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
  [Action("ThrowExceptionDotTrace", "Throw Exception", Id = 5938)]
  [InternalAction]
  public class ThrowExceptionActionHandler : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
    }

    /// <summary>
    /// Pairs the exception type's simple name, e.g. "InvalidOperationException", with a delegate.
    /// Invoking the delegate throws a new T and catches it at once, so the exception only reaches
    /// Logger.LogException and never escapes. The new() constraint is what allows T to be created
    /// here.
    /// </summary>
    Pair<string, Action> CreateItem<T>() where T : Exception, new()
    {
      return Pair.Of<string, Action>(typeof(T).Name, () => {
                                                       try
                                                       {
                                                         throw new T();
                                                       }
                                                       catch (Exception e)
                                                       {
                                                         Logger.LogException(e);
                                                       }
      });
    }
  }
}
