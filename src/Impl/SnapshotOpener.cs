/*
 * Opens a profiler snapshot file from the UI thread. If no snapshot is loaded in this process, the
 * file is probed by a trial read. An old-format file is first converted into a sibling
 * "Converted.dtp" file, unless one is already there, and the result is opened through the snapshot
 * manager in a non-cancelable UI task. If a snapshot is already loaded, the viewer executable is
 * started as a new process for the file instead. Before either path, a file already open here or
 * in a remote instance is refused with a warning. ProbingSnapshotReader maps read failures to
 * Continue, Mismatch or CancelReading.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Progress;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.dotTrace.SnapshotConvertorLib;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.Profiler.Snapshot.Interface;
using JetBrains.Profiler.Snapshot.Reader;
using JetBrains.Threading;
using JetBrains.UI.Application;
using JetBrains.UI.Application.Progress;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Application;
using JetBrains.Profiler.Snapshot.Legacy;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.dotTrace.Snapshot.Performance.Section;
using MessageBox = JetBrains.Util.MessageBox;

namespace JetBrains.dotTrace.Impl
{
    [ShellComponent]
    public class SnapshotOpener
    {
        private const string cTaskTitle = "Open Snapshot";
        private const string cTaskName = "Reading file";
        private const string cConversionTaskTitle = "Open Snapshot";
        private const string cConversionTaskName = "Converting source snapshot to ";
        private const string cAlreadyLoadedMessage = "This snapshot is already loaded";
        private readonly IThreading Threading;
        private readonly ISnapshotManager SnapshotMgr;
        private readonly IWindowsHookManager HookMgr;
        private readonly StrategyConstants Consts;
        private readonly IUIApplication myUiApp;
        private readonly WorkerThreadShop ThreadShop;
        private readonly IWin32Window Parent;
        private readonly RemoteInstancesManager myRemoteInstancesManager;

        public SnapshotOpener(
            [NotNull] IThreading threading,
            [NotNull] ISnapshotManager snapshotMgr,
            [NotNull] IWindowsHookManager hookMgr,
            [NotNull] StrategyConstants consts,
            [NotNull] IUIApplication uiApp,
            [NotNull] WorkerThreadShop threadShop,
            [NotNull] IWin32Window parent,
            [NotNull] RemoteInstancesManager remoteInstancesManager)
        {
            Threading = threading;
            SnapshotMgr = snapshotMgr;
            HookMgr = hookMgr;
            Consts = consts;
            myUiApp = uiApp;
            ThreadShop = threadShop;
            Parent = parent;
            myRemoteInstancesManager = remoteInstancesManager;
        }

        public void Open([NotNull] FileSystemPath indexFile, bool isTemporary)
        {
            // Callers must be on the dispatcher thread and inside a reentrancy guard, because the
            // method shows message boxes and runs UI tasks.
            Threading.ReentrancyGuard.AssertGuarded();
            Threading.Dispatcher.AssertAccess();

            if (indexFile.IsNullOrEmpty())
                throw new ArgumentNullException("indexFile");

            // Opening the same file twice is refused, whether it is open in this process or in a
            // remote instance.
            if (HaveThisSnapshotLoaded(SnapshotMgr, indexFile))
            {
                MessageBox.ShowExclamation(cAlreadyLoadedMessage, string.Empty);
                return;
            }

            // Only a process with no current snapshot opens the file itself; otherwise the else
            // branch hands the file to another viewer process.
            if (SnapshotMgr.CurrentSnapshot.Value == null)
            {
                ProbingSnapshotReader reader = new ProbingSnapshotReader();
                ProbingSnapshotReader.ProbeResult probeResult = reader.ProbeLoad(indexFile);
                if (probeResult == ProbingSnapshotReader.ProbeResult.Mismatch)
                {
                    // Drops the last three characters (the extension) and appends "Converted.dtp".
                    // For example, "C:\s\run.dtp" becomes "C:\s\run.Converted.dtp".
                    string newFileName =
                        indexFile.FullPath.Substring(0, indexFile.FullPath.Length - 3) + "Converted.dtp";
                    FileSystemPath outputFile = new FileSystemPath(newFileName);
                    // An existing converted file is reused as is; conversion runs only when the
                    // output is missing.
                    if (outputFile.Exists == FileSystemPath.Existence.Missing)
                    {
                        ConvertorSnapshotLoader convertor = new ConvertorSnapshotLoader();
                        var executionUIShell = new UITaskExecutorRuns(TaskThreadAffinity.Main, Threading, myUiApp, HookMgr, ThreadShop, Parent);
                        executionUIShell.ExecuteTask(cTaskTitle, TaskCancelable.No, progress =>
                        {
                            progress.TaskName = cConversionTaskName + outputFile.Name;
                            try
                            {
                                convertor.Load(indexFile, outputFile, progress);
                            } catch (Exception e)
                            {
                                // On a conversion failure the partial output is deleted. The
                                // existence check after the task therefore finds it missing and
                                // returns without opening anything.
                                System.IO.File.Delete(outputFile.FullPath);
                                MessageBox.ShowError("Failed to perform convertor for snapshot data from the previous version of Profiler: "+e.Message, string.Empty);
                            }
                        });
                        if (outputFile.Exists == FileSystemPath.Existence.Missing)
                            return;
                    }
                    // From here on, the converted file is what gets opened.
                    indexFile = outputFile;
                }
                else if (probeResult == ProbingSnapshotReader.ProbeResult.CancelReading)
                {
                    // CancelReading comes from an UnsupportedFormatException during the probe, so
                    // nothing is opened.
                    MessageBox.ShowError("The format of the snapshot file is not recognized", string.Empty);
                    return;
                }
                // A Continue result, or a converted file, reaches this open; a non-null message
                // means the snapshot manager reported a failure.
                string errorMessage = OpenExecute(indexFile, isTemporary);
                if (errorMessage != null)
                {
                    MessageBox.ShowError(errorMessage, string.Empty);
                    return;
                }
            }
            else
            {
                // Builds the viewer's arguments. For example, a temporary "C:\s\a.dtp" gives
                // /temporary "C:\s\a.dtp", with the path quoted so spaces survive.
                StringBuilder args = new StringBuilder();
                if (isTemporary)
                {
                    args.Append('/').Append("temporary").Append(' ');
                }
                args.Append('"').Append(indexFile).Append('"');

                Process.Start(Consts.ViewerPath, args.ToString());
            }
        }

        [CanBeNull]
        private string OpenExecute(FileSystemPath indexFile, bool isTemporary)
        {
            // errorMessage is captured by the task delegate and set through SnapshotMgr.Open's out
            // parameter; it stays null unless Open reports an error.
            string errorMessage = null;
            var executionUIShell = new UITaskExecutorRuns(TaskThreadAffinity.Main, Threading, myUiApp, HookMgr, ThreadShop, Parent);
            executionUIShell.ExecuteTask(cTaskTitle, TaskCancelable.No, progress =>
                {
                    progress.TaskName = cTaskName;
                    SnapshotMgr.Open(progress, indexFile, isTemporary, out errorMessage);
                });
            return errorMessage;
        }

        /// <summary>
        /// Returns true when the path equals the current snapshot's index file or last saved
        /// location. Otherwise it returns true when any remote instance reports the same path, made
        /// absolute against the current directory and compared ignoring case. It returns false in
        /// every other case.
        /// </summary>
        private bool HaveThisSnapshotLoaded([NotNull] ISnapshotManager ssMgr, [NotNull] FileSystemPath indexFile)
        {
            ISnapshot currentSnapshot = ssMgr.CurrentSnapshot.Value;
            if (currentSnapshot != null)
            {
                if (currentSnapshot.IndexFile == indexFile || currentSnapshot.LastSavedLocation.Value == indexFile)
                {
                    return true;
                }
            }

            // Remote paths are compared as absolute paths, so a relative indexFile is resolved
            // against the current directory first.
            string pathToCheck = indexFile.ToAbsolutePath(FileSystemUtil.GetCurrentDirectory()).FullPath;

            foreach (RemoteInstancesManager.RemoteInstance instance in myRemoteInstancesManager.Instances)
            {
                try
                {
                    // A TargetInvocationException or COMException from a remote query skips that
                    // instance, so an instance that fails to answer counts as not holding the
                    // file.
                    string remotePath = ssMgr.GetRemoteSnapshotPath(instance);
                    if (String.Compare(remotePath, pathToCheck, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
                catch (TargetInvocationException)
                {
                    // Sometimes the call to the interface gets rejected with TargetInvocationException.
                    // This call is not very important, so we ingore this error.
                }
                catch (COMException)
                {
                }
            }

            return false;
        }
    }

    /// <summary>
    /// A snapshot reader used only to test whether a file can be read, before the real open.
    /// </summary>
    internal class ProbingSnapshotReader : SnapshotReader
    {
        public enum ProbeResult
        {
            Continue,
            Mismatch,
            CancelReading
        }

        /// <summary>
        /// Maps UnsupportedFormatException to CancelReading and VersionMismatchException to
        /// Mismatch. Any other exception is logged silently and rethrown to the caller, and a clean
        /// read gives Continue. The storage is disposed on every path by the using block.
        /// </summary>
        public ProbeResult ProbeLoad(FileSystemPath indexFile)
        {
            try
            {
                using (ISnapshotStorage storage = SnapshotUtil.Open(indexFile))
                    FilterPreLoadCallTrees(storage);
                return ProbeResult.Continue;
            } catch (UnsupportedFormatException)
            {
                return ProbeResult.CancelReading;
            } catch (VersionMismatchException)
            {
                return ProbeResult.Mismatch;
            } catch(Exception ex)
            {
                Logger.LogExceptionSilently(ex);
                throw;
            }
        }

      /// <summary>
      /// Handed to ReadSnapshot together with the storage.
      /// </summary>
      private const uint Magic = 1179669572;

        private void FilterPreLoadCallTrees(ISnapshotStorage storage)
    {
            // Reads with no progress display; for each call-tree section a CallTreeSection is
            // built and discarded, and the callback returns true for every section type.
            ReadSnapshot(storage, Magic, NullProgressIndicator.Instance, (section) =>
        {
            switch (section.Type)
            {
                    case Profiler.Snapshot.SectionType.CallTreeSection:
              {
                  new CallTreeSection(section, 0);
                  return true;
              }

            }
            return true;
        });
    }
    }
}
