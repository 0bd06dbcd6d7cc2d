/*
 * Defines how a profiling run saves each snapshot, returning its path, and each core log. It also
 * defines what the run reports afterwards: the snapshots taken, their count, their directory, and
 * whether any save failed.
 */
using System.Collections.Generic;
using JetBrains.Profiler.Profile;
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  /// <summary>Where a profiling run puts its snapshots and core logs.</summary>
  public interface IDoneStrategy
  {
    FileSystemPath SaveSnapshot(SnapshotDoneEventArgs args);
    void OnLogDone(LogDoneEventArgs args);
    bool HasErrorsOnSavingSnapshot { get; }
    int TakenSnapshotsCount { get; }
    IEnumerable<FileSystemPath> TakenSnapshots { get; }
    FileSystemPath SaveSnapshotDirPath { get; }
  }
}
