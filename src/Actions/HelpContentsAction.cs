/*
 * Handles the HelpContents action by opening the offline CHM help file at its table of contents,
 * with the main window as the help window's parent.
 */
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.Application;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler("HelpContents")]
  public class HelpContentsAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // The action is enabled in every context, because nothing in the context decides whether
      // help can be shown.
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IMainWindow mainWindow = context.GetComponent<IMainWindow>();
      FileSystemPath pathToChmHelpFile = context.GetComponent<OfflineHelp>().GetOfflineHelpFilePath();
      Help.ShowHelp((Control) mainWindow, pathToChmHelpFile.FullPath, HelpNavigator.TableOfContents);
    }
  }
}
