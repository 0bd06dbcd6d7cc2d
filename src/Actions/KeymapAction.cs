/*
 * Opens the offline CHM help file directly at its keyboard shortcuts page, with the main window as
 * owner; the command is always enabled.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.Application;
using JetBrains.Util;
using System.Windows.Forms;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler("Keymap")]
  public class KeymapAction : IActionHandler
  {
    /// <summary>
    /// A topic inside the compiled help file, written as file::/page and passed to Help.ShowHelp as
    /// the URL to open.
    /// </summary>
    private const string cShortcutsAddress = "dotTrace.chm::/Reference__Keyboard_Shortcuts.html";

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IMainWindow mainWindow = context.GetComponent<IMainWindow>();
      FileSystemPath pathToChmHelpFile = context.GetComponent<OfflineHelp>().GetOfflineHelpFilePath();
      Help.ShowHelp((Control) mainWindow, pathToChmHelpFile.FullPath, cShortcutsAddress);
    }
  }
}
