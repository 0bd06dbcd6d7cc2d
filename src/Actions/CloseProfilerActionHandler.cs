/*
 * Action that is always enabled and, when run, closes the application's main window by casting the
 * shell's main window to a Windows Forms Form and calling Close on it.
 */
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class CloseProfilerActionHandler : IActionHandler
  {
    //---------- IActionHandler implementation ------------------------------------------------

    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ((Form) UIApplicationShell.Instance.MainWindow).Close();
    }

    #endregion
  }
}
