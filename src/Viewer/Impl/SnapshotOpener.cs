/*
 * Opens a saved snapshot in this viewer, probing its format first and converting snapshots from an
 * older version into a sibling file before loading. The file is only loaded here when this
 * instance holds no snapshot and no other running instance has it; otherwise it goes to
 * OpenSnapshotUtil. Unreadable or unrecognised files produce an error dialog instead of a load.
 * Every call must come from the UI dispatcher under a reentrancy guard.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Progress;
using JetBrains.Common.Util.Shell.Viewers.InstanceManager;
using JetBrains.dotTrace.SnapshotConvertorLib;
using JetBrains.dotTrace.SnapshotsManagement;
using System.Windows.Forms;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;
using JetBrains.Profiler.Snapshot.Legacy;
using JetBrains.Profiler.Snapshot.Interface;
using JetBrains.Common.Util.Shell.ViewerHelpers;

namespace JetBrains.dotTrace.Viewer.Impl
{
  [ShellComponent]
  public class SnapshotOpener
  {
    [NotNull] private readonly IThreading Threading;
    [NotNull] private readonly ISnapshotManager SnapshotMgr;
    [NotNull] private readonly ISnapshotManagerUi mySnapshotMgrUi;
    [NotNull] private readonly IWindowsHookManager HookMgr;
    [NotNull] private readonly IUIApplication myUiApp;
    [NotNull] private readonly WorkerThreadShop ThreadShop;
    /// <summary>
    /// Knows which snapshots other running viewer instances hold; checked before loading locally.
    /// </summary>
    [NotNull] private readonly RemoteInstancesManager myRemoteInstancesManager;
    [NotNull] private readonly OpenSnapshotUtil myOpenSnapshotUtil;
    [NotNull] private readonly ILogger myLogger;

    private const string cConversionTaskTitle = "Open Snapshot";
    /// <summary>
    /// Prefix for the progress task name; the output file name is appended.
    /// </summary>
    private const string cConversionTaskName = "Converting source snapshot to ";

    public SnapshotOpener([NotNull] IThreading threading, [NotNull] ISnapshotManager snapshotMgr,
      [NotNull] ISnapshotManagerUi snapshotMgrUi, [NotNull] IWindowsHookManager hookMgr,
      [NotNull] IUIApplication uiApp, [NotNull] WorkerThreadShop threadShop,
      [NotNull] RemoteInstancesManager remoteInstancesManager, [NotNull] OpenSnapshotUtil openSnapshotUtil,
      [NotNull] ILogger logger)
    {
      Threading = threading;
      SnapshotMgr = snapshotMgr;
      mySnapshotMgrUi = snapshotMgrUi;
      HookMgr = hookMgr;
      myUiApp = uiApp;
      ThreadShop = threadShop;
      myRemoteInstancesManager = remoteInstancesManager;
      myOpenSnapshotUtil = openSnapshotUtil;
      myLogger = logger;
    }

    /// <summary>
    /// Returns false when the snapshot is already current here or is passed to OpenSnapshotUtil,
    /// and true when it was opened here or an error was shown, including any caught exception.
    /// </summary>
    public bool Open([NotNull] FileSystemPath indexFile, string presentableSnapshotName = null, string reason = "int", bool isTemporary = false)
    {
      if (indexFile.IsNullOrEmpty()) throw new ArgumentNullException("indexFile");
      // Must run on the dispatcher inside a reentrancy guard, since it shows dialogs and runs a
      // progress task.
      Threading.ReentrancyGuard.AssertGuarded();
      Threading.Dispatcher.AssertAccess();

      try
      {
        // Reopening the current snapshot, by its index path or its last saved path, does nothing.
        if (HaveThisSnapshotLoadedInCurrentInstance(SnapshotMgr, indexFile))
          return false;

        // Loads locally only when no other instance has this file and this instance has no
        // snapshot yet; otherwise the file goes to OpenSnapshotUtil below.
        if (!RemoteInstancesManagerEx.SnapshotAlreadyOpened(myRemoteInstancesManager, indexFile) && SnapshotMgr.CurrentSnapshot.Value == null)
        {
          var srcReader = new ProbingSnapshotReader();
          // Reads the whole file once through the probing reader to classify it; Continue falls
          // through to a normal open.
          var res = srcReader.ProbeLoad(indexFile);

          switch (res)
          {
            case ProbingSnapshotReader.ProbeResult.Mismatch:
              {
                // The converted copy sits beside the source with its extension replaced by
                // Converted.dtp; if that file already exists, conversion is skipped and the
                // existing copy is opened.
                var outputFile = indexFile.ChangeExtension("Converted.dtp");
                if (outputFile.Exists == FileSystemPath.Existence.Missing)
                {
                  var convertor = new ConvertorSnapshotLoader();
                  // IO-bound, non-cancelable task owned by the active main window, if there is
                  // one.
                  var runner = new UITaskExecutorRuns(TaskThreadAffinity.IO_BOUND, Threading, myUiApp, HookMgr, ThreadShop, IMainWindowEx.TryGetActiveWindow(myUiApp.MainWindow), (x, y) => { });
                  runner.ExecuteTask(cConversionTaskTitle, TaskCancelable.No, progress =>
                  {
                    progress.TaskName = $"{cConversionTaskName}{outputFile.Name}";
                    try
                    {
                      convertor.Load(indexFile, outputFile, progress);
                    }
                    catch (Exception conversionException)
                    {
                      // A conversion error is shown from inside the task and leaves no partial
                      // copy behind, so that the open below stops.
                      System.IO.File.Delete(outputFile.FullPath);
                      mySnapshotMgrUi.ShowError("Failed to perform convertor for snapshot data from the previous version of Profiler: " +
                                                conversionException.Message);
                      return;
                    }
                  });
                  if (outputFile.Exists == FileSystemPath.Existence.Missing)
                    return true;
                }
                indexFile = outputFile;
              }

              break;
            case ProbingSnapshotReader.ProbeResult.CancelReading:
              // Unrecognised format, no access or unreadable file: show the probe's message and
              // return true without opening.
              mySnapshotMgrUi.ShowError("The format of the snapshot file is not recognized", srcReader.AuxMessage);
              return true;
            case ProbingSnapshotReader.ProbeResult.NoAccess:
            case ProbingSnapshotReader.ProbeResult.CantRead:
              mySnapshotMgrUi.ShowError("Cannot read snapshot file", srcReader.AuxMessage);
              return true;
          }

          SnapshotMgr.Open(indexFile, presentableSnapshotName, reason, isTemporary);
          return true;
        }
        myOpenSnapshotUtil.Open(indexFile, isTemporary);
        return false;
      }
      catch (Exception e)
      {
        // Any failure, including from conversion setup or SnapshotMgr.Open, is logged silently and
        // shown to the user; the method then returns true.
        myLogger.LogExceptionSilently(e);
        mySnapshotMgrUi.ShowError(e.Message);
      }

      return true;
    }

    /// <summary>
    /// True when the current snapshot's index file or its last saved location equals the requested
    /// path; false when nothing is loaded.
    /// </summary>
    private static bool HaveThisSnapshotLoadedInCurrentInstance(ISnapshotManager ssMgr, FileSystemPath indexFile)
    {
      var cur = ssMgr.CurrentSnapshot.Value;
      if (cur != null)
      {
        if (cur.IndexFile == indexFile || cur.LastSavedLocation.Value == indexFile)
          return true;
      }

      return false;
    }
  }
}
