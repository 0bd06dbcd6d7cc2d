/*
 * Publishes three facts about this snapshot to other running instances: its presentable name, the
 * full path of its last saved location, and its mode as Sampling or Tracing. Each is registered
 * under a fixed key for the given lifetime and supplied as a delegate, so the value is read from
 * the snapshot when the delegate runs.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Common.Util.Shell.Viewers.InstanceManager;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Components
{
  [SnapshotComponent]
  public class SnapshotRemoteProperties
  {
    /// <summary>
    /// ComparisonSnapshot compares a remote instance's type against these two strings, so both
    /// sides depend on the same values.
    /// </summary>
    public const string SamplingMode = "Sampling";
    public const string TracingMode = "Tracing";

    public SnapshotRemoteProperties([NotNull] Lifetime lifetime,
          [NotNull] PerformanceSnapshot shot,
          [NotNull] RemotePropertyRegistrator remotePropertyRegistrator)
    {
      if (lifetime == null) throw new ArgumentNullException(nameof(lifetime));
      if (shot == null) throw new ArgumentNullException(nameof(shot));
      if (remotePropertyRegistrator == null) throw new ArgumentNullException(nameof(remotePropertyRegistrator));

      remotePropertyRegistrator.Register(lifetime, "Snapshot",
        () => shot.PresentableName);
      remotePropertyRegistrator.Register(lifetime, "SnapshotFullPath",
        () => shot.LastSavedLocation.Value?.FullPath);
      remotePropertyRegistrator.Register(lifetime, "SnapshotType",
        () => shot.IsSamplingMode ? SamplingMode : TracingMode);
    }
  }
}
