/*
 * Sends one anonymous statistics record for each non-null snapshot that becomes current. The
 * constructor subscribes to snapshot changes for the component's lifetime. Each performance
 * snapshot is turned into a JSON object of identity, environment, size and count figures. That
 * object is passed to the base tracker's CollectStatistics under the provider registered as "sn".
 */
using System;
using System.Linq;
using JetBrains.Application;
using JetBrains.Common.ActivityTracking;
using JetBrains.DataFlow;
using JetBrains.DotTrace.DataStructures.ActivityTracking;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.Util;
using JetBrains.Util.Interop;
using Newtonsoft.Json.Linq;

namespace JetBrains.dotTrace.Viewer.Components.Statistics
{
  [ShellComponent]
  public class SnapshotStatistics : PlatformActivityTracker.ActivityTrackingProviderBase
  {
    private readonly ILogger myLogger;

    public SnapshotStatistics(Lifetime lifetime, ILogger logger, ISnapshotManager snapshotManager)
      : base(ViewerCode.DotTrace, "sn")
    {
      myLogger = logger;
      snapshotManager.CurrentSnapshot.Change.Advise_NewNotNull(lifetime, args => ProcessSnapshot(args.New));
    }

    private void ProcessSnapshot(ISnapshot snapshot)
    {
      // An exception while reading the snapshot is handled through the logger instead of reaching
      // the change notification that called this method.
      myLogger.CatchSilent(() =>
      {
        var performanceSnapshot = snapshot as PerformanceSnapshot;
        // Snapshots of any other kind produce no record at all.
        if (performanceSnapshot == null)
          return;

        var root = new JObject();
        root.Add("id", performanceSnapshot.Environment.SnapshotIdentity.SnapshotGuid.ToString());
        root.Add("cid", performanceSnapshot.Environment.SnapshotIdentity.CoreIdentity.ProcessGuid.ToString());
        root.Add("reason", performanceSnapshot.Reason);
        root.Add("size", CalculateSnapshotSize(performanceSnapshot.IndexFile));
        root.Add("cpu", performanceSnapshot.Environment.ProcessorArchitecture.ToPresentableString());
        root.Add("clr", performanceSnapshot.Environment.RuntimeName);
        root.Add("os", performanceSnapshot.Environment.OsName);
        root.Add("core", performanceSnapshot.Environment.BuildVersion.ToString());
        root.Add("mods", performanceSnapshot.ModulesCount);
        root.Add("funcs", performanceSnapshot.FunctionsCount);
        
        var nodeByThread = performanceSnapshot.RootNodeByThread;
        // "thrds" is added only when a per-thread root exists; its number of direct children is
        // taken as the thread count.
        if (nodeByThread != null)
        {
          var threadCount = nodeByThread.GetChildren().Count();
          root.Add("thrds", threadCount);
        }

        CollectStatistics(root);
      });
    }

    private static long CalculateSnapshotSize(FileSystemPath indexFile)
    {
      if (indexFile == null)
        throw new ArgumentNullException("indexFile");
        
      if (!indexFile.ExistsFile)
        return 0;

      // Sums the lengths of the files in the index file's directory whose names are the index file
      // name followed by a dot and anything. For example, with a.dtp, the files a.dtp.0 and
      // a.dtp.1 of 100 and 50 bytes give 150. A missing index file gives 0.
      return indexFile.Directory.GetChildFiles(indexFile.Name + ".*").Sum(x => x.GetFileLength());
    }
  }
}
