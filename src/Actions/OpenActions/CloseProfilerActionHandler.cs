/*
 * Closes the application's main window; the action is always enabled.
 */
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Application.Components;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Actions.OpenActions
{
  [ActionHandler]
  public class CloseProfilerActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ComponentContainerForFactoring containerForFactoring = context.GetData<ComponentContainerForFactoring>(DataConstants.ComponentContainerForFactoring);
      // With no container in the data context the action does nothing. Otherwise the IMainWindow
      // component is cast to a WinForms Form, and the cast throws if it is not one.
      if (containerForFactoring == null)
        return;
      ((Form) containerForFactoring.Container.GetComponent<IMainWindow>()).Close();
    }
  }
}
