/*
 * Shows a file dialog and opens the chosen snapshot file. The handler is registered under both the
 * OpenSnapshot and OpenSnapshotForToolbar ids, and Update always returns true. Execute resolves
 * the snapshot manager, the main window and SnapshotOpener from the context. It filters the dialog
 * with the manager's OpenFilter and accepts only existing files.
 */
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.Impl;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.UI.Application;
using JetBrains.Util;
using System.Windows.Forms;

namespace JetBrains.dotTrace.Actions.OpenActions
{
  // ReSharper disable once UnusedMember.Global
  [ActionHandler("OpenSnapshot", "OpenSnapshotForToolbar")]
  public class OpenSnapshotAction : IActionHandler
  {
#pragma warning disable IDE1006 // Naming Styles
    public const string Id = "OpenSnapshot";
#pragma warning restore IDE1006 // Naming Styles
    
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var manager = context.GetComponent<ISnapshotManager>();
      IMainWindow mainWindow = context.GetComponent<IMainWindow>();
      var opener = context.GetComponent<SnapshotOpener>();

      var dialog = new OpenFileDialog { Filter = manager.OpenFilter, CheckFileExists = true };
      // Cancelling the dialog leaves everything unchanged.
      if (dialog.ShowDialog(mainWindow) == DialogResult.OK)
      {
        // TryParse returns null for a name it cannot parse, and then no snapshot is opened.
        FileSystemPath path = FileSystemPath.TryParse(dialog.FileName);
        if (path != null)
        {
          opener.Open(path, false);
        }
      }
    }
  }
}
