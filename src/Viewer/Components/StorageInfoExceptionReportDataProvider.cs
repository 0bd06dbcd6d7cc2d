/*
 * Adds details about the current snapshot to exception reports: a branch entry, then the snapshot
 * properties, the recorded environment, and the active tab with its view type. Each section is
 * written into one reused builder that is cleared first and then attached under its own heading.
 * The sections stop at the first missing piece: with no current performance snapshot only the
 * branch entry is added, and with no tab tracker or no active tab the view section is left out. A
 * second component reports that exceptions are not stored.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.ExceptionReport;
using JetBrains.Application.Progress;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.Profiler.Snapshot.Interface;
using JetBrains.Profiler.Snapshot.Interface.Section.Environment;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Components
{
  [ShellComponent]
  public class StorageInfoExceptionReportDataProvider : IExceptionReportDataProvider
  {
    [NotNull] private readonly ISnapshotManager mySnapshotManager;

    public StorageInfoExceptionReportDataProvider([NotNull] ISnapshotManager snapshotManager)
    {
      if (snapshotManager == null) throw new ArgumentNullException(nameof(snapshotManager));
      mySnapshotManager = snapshotManager;
    }

    public void ProvideExceptionData(Exception ex)
    {
      var sb = new StringBuilder();

      ex.AddData("Branch",
        () => "");

      var snapshot = mySnapshotManager.CurrentSnapshot.Value as PerformanceSnapshot;
      if (snapshot == null)
        return;

      var snapshotIndexFile = snapshot.IndexFile;
      sb.Length = 0;
      sb.AppendFormat("Path: {0}\n", snapshotIndexFile);
      // Size is measured with a null progress indicator, so no progress is shown while the report
      // is built.
      sb.AppendFormat("Size: {0}\n", SnapshotUtil.GetLength(NullProgressIndicator.Instance, snapshotIndexFile));
      sb.AppendFormat("Is sampling: {0}\n", snapshot.IsSamplingMode ? "yes" : "no");
      sb.AppendFormat("Measure Unit: {0}\n", snapshot.TimeResolution);
      sb.AppendFormat("Sections #: {0}\n", snapshot.RawSnapshot.Groups.Length);
      ex.AddData("Snapshot properties", sb.ToString());

      var environment = snapshot.Environment;
      sb.Length = 0;
      sb.AppendFormat("Command line: {0}\n", environment.CommandLine);
      sb.AppendFormat("OS: {0}\n", environment.OsName);
      sb.AppendFormat("Profiler: {0}\n", environment.BuildVersion);
      sb.AppendFormat(".NET runtime: {0}\n", environment.RuntimeName);
      ex.AddData("Environment", sb.ToString());

      // The tab tracker is looked up in the snapshot's own container and may be absent.
      var tabTracker = snapshot.ComponentContainer.TryGetComponent<PerformanceTabTracker>();
      if (tabTracker == null)
        return;

      var tabData = tabTracker.ActiveTabDataSink.Value;
      if (tabData == null)
        return;

      var viewType = tabData.ActiveTab.GetValue().Type;
      sb.Length = 0;
      // The line reads as the root name, a slash, then the active view type.
      sb.AppendFormat("Tab: {0}/{1}\n", tabData.TabRoot.Name, viewType);
      ex.AddData("View properties", sb.ToString());
    }
  }

  [ShellComponent]
public class ExceptionStorageBehavior : IExceptionStorageBehavior
{
  public bool StoreExceptions => false;
}
}
