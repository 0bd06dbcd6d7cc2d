/*
 * Keeps the snapshot open in the UI, exposes it to data contexts and remote instances, and handles
 * it at shutdown. The constructor registers a Snapshot data rule returning the current snapshot
 * and an action that runs when the lifetime ends. It also adds this object as a remote property
 * provider, removed when the lifetime ends. At shutdown the user is offered to save an unsaved,
 * non-empty snapshot before the manager is closed. GetValue answers remote queries by property
 * name.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.DataFlow;
using JetBrains.Profiler.Host;
using JetBrains.UI.Application;
using JetBrains.Util;
using JetBrains.Application.Parts;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent(ProgramConfigurations.ALL)]
  public class SnapshotsManager : SnapshotsManagerWithUi, IRemotePropertyProvider
  {
    [NotNull] private readonly IUIManager myUiMgr;

    public SnapshotsManager([NotNull] Lifetime lifetime,
                            [NotNull] RemoteInstancesManager remoteInstancesManager,
                            [NotNull] IUIManager uimgr,
                            [NotNull] IMainWindow mainWindow,
                            [NotNull] UITaskExecutor executor,
                            [NotNull] DataContexts contexts,
                            [NotNull] IComponentContainer componentContainer,
                            [NotNull] IHostManager hostManager,
                            [NotNull] ProductConfigurations configs,
                            [NotNull] IForegroundProgressPresenter foregroundProgressPresenter,
                            [NotNull] IPartsCatalogueSet partsCatalogueSet)
      : base(mainWindow, executor, componentContainer, hostManager, configs, foregroundProgressPresenter, partsCatalogueSet)
    {
      if (remoteInstancesManager == null) throw new ArgumentNullException("remoteInstancesManager");
      if (contexts == null) throw new ArgumentNullException("contexts");
      if (partsCatalogueSet == null) throw new ArgumentNullException("partsCatalogueSet");
      myUiMgr = uimgr;
      // The rule reads myCurrentSnapshot on each request, so it reflects whichever snapshot is
      // open at that moment.
      contexts.RegisterDataRule(lifetime, "Snapshot", DataConstants.Snapshot, dc => myCurrentSnapshot.Value);
      lifetime.AddAction(CheckSnapshotOnShutdown);
      lifetime.AddDispose(remoteInstancesManager.AddRemotePropertyProvider(this));
    }

    /// <summary>
    /// Close runs in the finally block, so it happens even if the prompt or the save throws.
    /// myCurrentSnapshot is disposed only when no exception escaped.
    /// </summary>
    private void CheckSnapshotOnShutdown()
    {
      try
      {
        if (myCurrentSnapshot.Value != null)
        {
          PerformanceSnapshot snapshot = (PerformanceSnapshot) CurrentSnapshot.Value;

          if (snapshot != null &&
              snapshot.IsNotSaved &&
              !snapshot.IsEmpty &&
              MessageBox.ShowYesNo("Save current snapshot?", "Save snapshot", MainWindow.Handle))
          {
            SaveSnapshotImpl(CurrentSnapshot.Value);
          }
        }
      } finally
      {
        Close();
      }

      myCurrentSnapshot.Dispose();
    }

    protected override bool SaveSnapshotImpl(ISnapshot snapshot)
    {
      // IsNotSaved is read before the base save, so the title is refreshed only for a snapshot
      // that had unsaved state when the save began, and only while a snapshot is open. The base
      // result is returned unchanged.
      bool wasNotSaved = snapshot.IsNotSaved;
      bool result = base.SaveSnapshotImpl(snapshot);
      if (wasNotSaved && null != myCurrentSnapshot.Value)
        myUiMgr.UpdateTitle(snapshot.PresentableName);
      return result;
    }

    /// <summary>
    /// Returns null for an unknown property or when no snapshot is open. SnapshotFullPath is also
    /// null for a snapshot with no saved location, and SnapshotType is Sampling or Tracing
    /// depending on IsSamplingMode.
    /// </summary>
    public string GetValue(string propertyName)
    {
      PerformanceSnapshot snapshot = CurrentSnapshot.Value == null ? null : (PerformanceSnapshot)CurrentSnapshot.Value;
      if (propertyName == "Snapshot")
      {
        return snapshot == null ? null : snapshot.PresentableName;
      }
      if (propertyName == "SnapshotFullPath")
      {
        return snapshot == null ? null : snapshot.LastSavedLocation.Value?.FullPath;
      }
      if (propertyName == "SnapshotType")
      {
        return snapshot == null ? null : (snapshot.IsSamplingMode ? "Sampling" : "Tracing");
      }
      return null;
    }
  }
}
