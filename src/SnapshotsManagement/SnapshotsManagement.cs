using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.Application.Parts;
using JetBrains.Application.UI.Progress;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.Profiler.Host;
using JetBrains.UI.Application;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapshotsManagement
{
  /// <summary>Holds the one snapshot the viewer shows.</summary>
  public interface ISnapshotManager
  {
    IProperty<ISnapshot> CurrentSnapshot { get; }
    void Open(FileSystemPath indexFile, string presentableName = null, string reason = null, bool isTemporary = false);
    /// <summary>Reads another snapshot beside the current one, for the lifetime (to compare with); null where it cannot be read.</summary>
    ISnapshot OpenAside(Lifetime lifetime, FileSystemPath indexFile);
    void Close();
    /// <summary>Asks whether to save the unsaved snapshot before closing it; false when the user cancels.</summary>
    bool CanClose();
    void SaveSnapshot(ISnapshot snapshot);
    void SaveSnapshotAs(ISnapshot snapshot);
  }

  /// <summary>What the snapshot manager asks of the user.</summary>
  public interface ISnapshotManagerUi
  {
    void ShowError(string errorStr, string description = null);
    FileSystemPath OpenSnapshotDialog();
    FileSystemPath SaveSnapshotDialog(ISnapshot snapshot);
    /// <summary>Whether to save the snapshot before closing it; null cancels the closing.</summary>
    bool? CanCloseSnapshotRequest();
  }

  public abstract class SnapshotManagerUiBase : ISnapshotManagerUi
  {
    public abstract void ShowError(string errorStr, string description = null);
    public abstract FileSystemPath OpenSnapshotDialog();
    public abstract FileSystemPath SaveSnapshotDialog(ISnapshot snapshot);
    public abstract bool? CanCloseSnapshotRequest();

    protected abstract UiTaskResult<T> RunTask<T>(Lifetime lifetime, UiTaskDelegate<T> uiTask, string taskName, Application.Progress.TaskCancelable taskType);
  }

  /// <summary>Opens a snapshot with its own component container (the [SnapshotComponent] classes) and closes it again.</summary>
  public abstract class SnapshotsManagerWithUi : ISnapshotManager
  {
    protected readonly Property<ISnapshot> myCurrentSnapshot = new Property<ISnapshot>("CurrentSnapshot");
    private readonly IComponentContainer myContainer;
    private readonly UITaskExecutor myExecutor;
    private LifetimeDefinition mySnapshotLifetime;

    protected SnapshotsManagerWithUi(IMainWindow mainWindow, UITaskExecutor executor, IComponentContainer componentContainer, IHostManager hostManager,
                                     ProductConfigurations configs, IForegroundProgressPresenter foregroundProgressPresenter, IPartsCatalogueSet partsCatalogueSet)
    {
      MainWindow = mainWindow;
      myContainer = componentContainer;
      myExecutor = executor;
    }

    protected IMainWindow MainWindow { get; private set; }

    public IProperty<ISnapshot> CurrentSnapshot { get { return myCurrentSnapshot; } }

    protected ISnapshotManagerUi Ui { get { return myContainer.GetComponent<ISnapshotManagerUi>(); } }

    public void Open(FileSystemPath indexFile, string presentableName = null, string reason = null, bool isTemporary = false)
    {
      Close();
      var snapshot = PerformanceSnapshot.Load(indexFile, isTemporary, presentableName, reason);
      mySnapshotLifetime = Lifetimes.Define(EternalLifetime.Instance, "Snapshot " + indexFile.Name);
      var container = new ComponentContainer(mySnapshotLifetime.Lifetime, "Snapshot", myContainer as ComponentContainer);
      container.Register(snapshot);
      snapshot.ComponentContainer = container;
      container.ComposeComponents(typeof(SnapshotComponentAttribute));
      myCurrentSnapshot.Value = snapshot;
    }

    /// <summary>The snapshot is read whole, so nothing of it stays open for the lifetime to release.</summary>
    public ISnapshot OpenAside(Lifetime lifetime, FileSystemPath indexFile)
    {
      PerformanceSnapshot snapshot = null;
      string error = null;
      if (!myExecutor.SingleThreaded.ExecuteTask("Loading second snapshot", Application.Progress.TaskCancelable.Yes, progress =>
      {
        try { snapshot = PerformanceSnapshot.Load(indexFile, false); }
        catch (System.Exception e) { error = e.Message; }
      }))
        return null;
      if (error != null) Ui.ShowError("Cannot read snapshot file", error);
      return snapshot;
    }

    public void Close()
    {
      if (myCurrentSnapshot.Value == null) return;
      myCurrentSnapshot.Value = null;
      mySnapshotLifetime.Terminate();
    }

    public bool CanClose()
    {
      var snapshot = myCurrentSnapshot.Value;
      if (snapshot == null || !snapshot.IsNotSaved) return true;
      var save = Ui.CanCloseSnapshotRequest();
      return save != null && (!save.Value || SaveSnapshotImpl(snapshot));
    }

    public void SaveSnapshot(ISnapshot snapshot)
    {
      SaveSnapshotImpl(snapshot);
    }

    public void SaveSnapshotAs(ISnapshot snapshot)
    {
      SaveSnapshotImpl(snapshot);
    }

    /// <summary>Asks where to save the snapshot and writes it there; false when the user cancels.</summary>
    protected virtual bool SaveSnapshotImpl(ISnapshot snapshot)
    {
      var file = Ui.SaveSnapshotDialog(snapshot);
      if (file == null) return false;
      ((PerformanceSnapshot) snapshot).SaveAs(file);
      return true;
    }
  }
}
