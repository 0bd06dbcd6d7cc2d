/*
 * An exception-report data provider that, when ProvideExceptionData is called, writes text about
 * the current state into a local StringBuilder. If the current snapshot is a PerformanceSnapshot,
 * it adds the file path and size, sampling mode, time resolution, section count and environment
 * details. If a multi-view tab is open, it adds the active tab's text with its view control. All
 * three managers are null-checked once in the constructor and kept for later calls.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.ViewingServices.MultiView;
using JetBrains.Profiler.Snapshot.Interface.Section.Environment;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;
using JetBrains.Application.Progress;
using JetBrains.Application.ExceptionReport;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent]
  public class StorageInfoExceptionReportDataProvider : IExceptionReportDataProvider
  {
    [NotNull] private readonly ITabManager myTabManager;
    [NotNull] private readonly MultiViewTabManager myMultiViewTabManager;
    [NotNull] private readonly ISnapshotManager mySnapshotManager;

    public StorageInfoExceptionReportDataProvider([NotNull] ITabManager tabManager,
      [NotNull] MultiViewTabManager multiViewTabManager,
      [NotNull] ISnapshotManager snapshotManager)
    {
      if (tabManager == null)
        throw new ArgumentNullException("tabManager");
      if (multiViewTabManager == null)
        throw new ArgumentNullException("multiViewTabManager");
      if (snapshotManager == null)
        throw new ArgumentNullException("snapshotManager");

      myTabManager = tabManager;
      myMultiViewTabManager = multiViewTabManager;
      mySnapshotManager = snapshotManager;
    }

    public void ProvideExceptionData(Exception ex)
    {
      StringBuilder data = new StringBuilder();

      // The as cast gives null both when no snapshot is open and when the open one is not a
      // PerformanceSnapshot, and either case skips the snapshot block.
      PerformanceSnapshot ps = mySnapshotManager.CurrentSnapshot.Value as PerformanceSnapshot;
      if (ps != null)
      {
        FileSystemPath indexFile = ps.IndexFile;

        data.Length = 0;
        data.AppendFormat("Path: {0}\n", indexFile);
        // The size is read with NullProgressIndicator, so the lookup reports no progress to the
        // user.
        data.AppendFormat("Size: {0}\n", SnapshotUtil.GetLength(NullProgressIndicator.Instance, indexFile));
        data.AppendFormat("Is sampling: {0}\n", ps.IsSamplingMode ? "yes" : "no");
        data.AppendFormat("Measure Unit: {0}\n", ps.TimeResolution);
        data.AppendFormat("Sections #: {0}\n", ps.RawSnapshot.Groups.Length);

        IEnvironmentSection env = ps.Environment;
        data.Length = 0;
        data.AppendFormat("Command line: {0}\n", env.CommandLine);
        data.AppendFormat("OS: {0}\n", env.OsName);
        data.AppendFormat("Profiler: {0}\n", env.BuildVersion);
        data.AppendFormat(".NET runtime: {0}\n", env.RuntimeName);
      }

      ITab currentTab = myTabManager.ActiveTab.Value;
      // The multi-view tab alone decides whether the tab line is written; the ITab from the active
      // tab property is then used for its text.
      MultiViewTab currentMultiViewTab = myMultiViewTabManager.GetCurrentTab();
      if (currentMultiViewTab != null)
      {
        data.Length = 0;
        // Writes the tab's text, a slash and the view control, e.g. "Tab: Call Tree/<view
        // control>".
        data.AppendFormat("Tab: {0}/{1}\n", currentTab.Text.Value, currentMultiViewTab.ViewControl);
      }
    }
  }
}
