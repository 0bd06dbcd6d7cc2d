/*
 * Opens a snapshot index file on the dispatcher thread and refuses a file that is already loaded,
 * either here or in a remote instance. When no snapshot is current, the file is opened in this
 * process inside a non-cancelable progress task, and any error message is shown in a dialog.
 * Otherwise a separate viewer process is started with the path as its argument.
 */
using System;
using System.Diagnostics;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Progress;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.Util;
using JetBrains.Threading;

namespace JetBrains.dotTrace.Impl {
  internal static class SnapShotUtil {
    private const string cTaskTitle = "Open Snapshot";
    private const string cTaskName = "Reading file";
    private const string cAlreadyLoadedMessage = "This snapshot is already loaded";
    private const string cCaption = "Snapshot loading failure";

    public static void Open(
      [NotNull] ISnapshotManager mgr,
      [NotNull] IThreading threading,
      [NotNull] StrategyConstants consts, 
      [NotNull] FileSystemPath indexFile, 
      bool isTemporary) 
    {
        // An empty path is rejected with the same exception as a null one.
        if (indexFile.IsNullOrEmpty())
            throw new ArgumentNullException("indexFile");

      threading.Dispatcher.AssertAccess();

      if (HaveThisSnapshotLoaded(mgr, indexFile))
      {
        MessageBox.ShowExclamation(cAlreadyLoadedMessage);
      }
      else
      {
        if (mgr.CurrentSnapshot.Value == null)
        {
          string errorMessage = null;
          SimpleTaskExecutor.Instance.ExecuteTask(cTaskTitle, TaskCancelable.No, progress =>
            {
              progress.TaskName = cTaskName;
              mgr.Open(progress, indexFile, isTemporary, out errorMessage);
            });

          if (errorMessage != null)
            MessageBox.ShowError(errorMessage, cCaption);
        }
        else
        {
          StringBuilder sb = new StringBuilder();
          // With isTemporary set and a path of snap.dtp, the arguments become /temporary
          // "snap.dtp"; without it they are just "snap.dtp".
          if (isTemporary)
          {
            sb.Append('/').Append("temporary").Append(' ');
          }
          sb.Append('"').Append(indexFile).Append('"');
          Process.Start(consts.ViewerPath, sb.ToString());
        }
      }
    }

    /// <summary>
    /// First matches the path against the current snapshot's index file or its last saved location.
    /// It then compares the absolute form of the path, ignoring case, with the snapshot path of
    /// each remote instance. An instance that throws a reflection invocation or COM exception is
    /// skipped, and the check goes on with the next one.
    /// </summary>
    private static bool HaveThisSnapshotLoaded(ISnapshotManager ssMgr, FileSystemPath indexFile)
    {
      ISnapshot ss = ssMgr.CurrentSnapshot.Value;
      if (ss != null)
      {
        if (ss.IndexFile == indexFile || ss.LastSavedLocation.Value == indexFile)
          return true;
      }

      string absPath = indexFile.ToAbsolutePath(FileSystemUtil.GetCurrentDirectory()).FullPath;

      RemoteInstancesManager mgr = PlatformObsoleteStatics.Instance.GetComponent<RemoteInstancesManager>();
      foreach (RemoteInstancesManager.RemoteInstance remote in mgr.Instances)
      {
        try
        {
          string remotePath = ssMgr.GetRemoteSnapshotPath(remote);
          if (string.Compare(remotePath, absPath, StringComparison.OrdinalIgnoreCase) == 0)
            return true;
        }
        catch (System.Reflection.TargetInvocationException)
        {
        }
        catch (System.Runtime.InteropServices.COMException)
        {
        }
      }

      return false;
    }
  }
}
