/*
 * Opens a finished snapshot in the viewer when it matches the current snapshot sequence. The
 * constructor subscribes to the launcher's SnapShotDone signal for the given lifetime. Each
 * notification looks up its entry by the current snapshot's sequence GUID and, if one is found,
 * posts the opening of that entry's index file, as a temporary snapshot, to the UI dispatcher.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.Threading;
using JetBrains.Util;
using JetBrains.dotTrace.Viewer.Impl;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent]
  public sealed class SnapshotDoneTracker
  {
    public SnapshotDoneTracker([NotNull] Lifetime lifetime, [NotNull] IExternalLauncher externalLauncher, [NotNull] ISnapshotManager shotMgr, [NotNull]IThreading threading, SnapshotOpener opener)
    {
      if (externalLauncher == null) throw new ArgumentNullException("externalLauncher");
      if (threading == null) throw new ArgumentNullException("threading");
      externalLauncher.SnapShotDone.Advise(lifetime, args =>
      {
        // With no current snapshot, Guid.Empty is used as the lookup key.
        var currentSnapId = shotMgr.CurrentSnapshot.Value == null ? Guid.Empty : shotMgr.CurrentSnapshot.Value.Environment.SnapshotIdentity.SequenceGuid;
        var eargs = args.TryGet(currentSnapId);

        // No entry matches the current sequence, so nothing is opened.
        if (eargs == null)
          return;

        // Opening is posted to the dispatcher and then passed through ReentrancyGuard, which runs
        // it now or queues it instead of nesting it inside work already running.
        threading.Dispatcher.BeginInvoke("Snapshot opening", () =>
          ReentrancyGuard.Current.ExecuteOrQueue("OpenSnapshot",
             () => opener.Open(eargs.IndexFile, isTemporary: true))
        );
      }
      );

    }
  }
}
