/*
 * Provides the standalone viewer's interface for snapshot management: Windows Forms open and save
 * dialogs owned by the main window, message boxes for errors and the close prompt, and a runner
 * for progress tasks. The dialog methods return null whenever the user cancels or the chosen path
 * is rejected. The save dialog proposes a name built from the snapshot's short name and refuses
 * the file the snapshot was last saved to.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.UI.Progress;
using JetBrains.Common.Util;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.UI.Application;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.Viewer.Components
{
  [ShellComponent]
  public class StandaloneSnapshotManagerUi : SnapshotManagerUiBase
  {
    private const string CantSaveMessage = "Snapshot can not be saved into the selected file";
    private const string InvalidFileNameMessage = "Invalid file name. Snapshot can not be saved";
    private const string DialogTitle = "Save snapshot";
    private const string Extension = ".dtp";
    private const string DtpFilter = "Performance Snapshot Files (*.dtp)|*.dtp";
    private const string AllFilter = "All files (*.*)|*.*";
    /// <summary>
    /// This gives two filter entries, with .dtp first so it is the default, then all files:
    /// "Performance Snapshot Files (*.dtp)|*.dtp|All files (*.*)|*.*".
    /// </summary>
    private const string OpenFilter = DtpFilter + "|" + AllFilter;

    private readonly IMainWindow myMainWindow;
    private readonly UITaskExecutor myExecutor;
    private readonly IForegroundProgressPresenter myForegroundProgressPresenter;

    public StandaloneSnapshotManagerUi([NotNull] IMainWindow mainWindow,
      [NotNull] IForegroundProgressPresenter foregroundProgressPresenter, [NotNull] UITaskExecutor executor)
    {
      if (mainWindow == null)
        throw new ArgumentNullException(nameof(mainWindow));
      if (foregroundProgressPresenter == null)
        throw new ArgumentNullException(nameof(foregroundProgressPresenter));
      if (executor == null)
        throw new ArgumentNullException(nameof(executor));

      myMainWindow = mainWindow;
      myForegroundProgressPresenter = foregroundProgressPresenter;
      myExecutor = executor;
    }


    public override bool? CanCloseSnapshotRequest()
    {
      // The prompt reuses the save title and is parented to the main window handle.
      return MessageBox.ShowYesNoCancel("Save current snapshot?", DialogTitle, myMainWindow.TryGetPrimaryWindowHandle());
    }

    public override void ShowError(string errorStr, string description = null)
    {
      // For example, ("Save failed", "Disk full") shows two lines, while a null or empty
      // description shows errorStr alone.
      var errorText = string.IsNullOrEmpty(description) ? errorStr : errorStr + "\n" + description;
      MessageBox.ShowError(errorText);
    }

    public override FileSystemPath OpenSnapshotDialog()
    {
      // CheckFileExists makes the dialog itself reject names of files that don't exist.
      var openFileDialog = new System.Windows.Forms.OpenFileDialog
      {
        Filter = OpenFilter,
        CheckFileExists = true
      };

      if (openFileDialog.ShowDialog(myMainWindow.TryGetPrimaryWindow()) != System.Windows.Forms.DialogResult.OK)
      {
        return null;
      }

      return FileSystemPath.TryParse(openFileDialog.FileName);
    }

    public override FileSystemPath SaveSnapshotDialog(ISnapshot snapshot)
    {
      var defaultFileName = CleanFileName(snapshot);
      var saveFileDialog = new System.Windows.Forms.SaveFileDialog
      {
        FileName = defaultFileName,
        Filter = DtpFilter,
        Title = DialogTitle,
        DefaultExt = Extension,
        AddExtension = true
      };

      if (saveFileDialog.ShowDialog(myMainWindow.TryGetPrimaryWindow()) != System.Windows.Forms.DialogResult.OK)
        return null;

      var newPath = FileSystemPath.TryParse(saveFileDialog.FileName);
      if (newPath.IsNullOrEmpty())
      {
        ShowError(InvalidFileNameMessage);
        return null;
      }

      // Saving onto the last saved location is refused; the static Equals also copes with a null
      // location.
      if (Equals(snapshot.LastSavedLocation.Value, newPath))
      {
        ShowError(CantSaveMessage);
        return null;
      }

      return newPath;
    }

    protected override UiTaskResult<T> RunTask<T>(
      Lifetime lifetime, UiTaskDelegate<T> uiTask, string taskName, Application.Progress.TaskCancelable taskType)
    {
      // result is assigned inside the callback; if uiTask throws, the exception is logged and
      // swallowed, and result is returned as it stands, null if it was never assigned.
      UiTaskResult<T> result = null;

      myExecutor.SingleThreaded.ExecuteTask(
        taskName, taskType, progress =>
      {
        try
        {
          result = uiTask(lifetime, progress, myForegroundProgressPresenter);
        }
        catch (Exception e)
        {
          Logger.LogException(e);
        }
      });

      return result;
    }

    private static string CleanFileName(ISnapshot snapshot)
    {
      // If the short name parses as a path, only its file name without the extension is kept;
      // otherwise ValidFilenameHelper makes a valid file name from it.
      var name = snapshot.PresentableShortNameWithoutDate;
      var filePath = FileSystemPath.TryParse(name);
      return filePath.IsEmpty ? ValidFilenameHelper.BuildValidFileName(name) : filePath.NameWithoutExtension;
    }
  }
}
