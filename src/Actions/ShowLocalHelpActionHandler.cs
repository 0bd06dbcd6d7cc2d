/*
 * Action that opens a compiled help file from the shell's install directory with the system's
 * default handler for that file type. It is enabled only while that file exists.
 */
using System.Diagnostics;
using System.IO;

using JetBrains.ActionManagement;
using JetBrains.Application;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class ShowLocalHelpActionHandler : IActionHandler
  {
    //---------- IActionHandler implementation ------------------------------------------------

    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return File.Exists(GetHelpPath());
    }

    private static string GetHelpPath()
    {
      return Path.Combine(Shell.Instance.InstallDir.FullPath, "dottrace.chm");
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      string helpPath = GetHelpPath();
      // Checked again because the file may have been removed after Update ran.
      if (File.Exists(helpPath))
      {
        Process.Start(helpPath);
      }
    }

    #endregion
  }
}
