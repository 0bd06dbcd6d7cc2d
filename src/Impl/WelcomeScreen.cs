/*
 * Builds the viewer's Home tab, which cannot be closed, and fills it with the WPF welcome screen;
 * then acts as that screen's action executor. The constructor creates the tab with a bold title
 * and an icon, and ties the tab's disposal to the lifetime. It then binds a WelcomeScreenVM over
 * the history manager and tutorial manager, with limits of 32 configurations and 10 history
 * snapshots. The view model calls back into the methods here. These start profiling through the
 * shared CommonActions helpers, or open a snapshot through the snapshot opener or the OpenSnapshot
 * action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Host.Configuration;
using JetBrains.Profiler.History;
using JetBrains.Profiler.HistoryUI;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.Threading;
using JetBrains.Util;
using IUiManager = JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.LaunchingServices;

namespace JetBrains.dotTrace.Impl
{

  [ShellComponent]
  internal sealed class WelcomeScreen : IWelcomeScreenActionsExecutor
  {
    private const string cHomeTabName = "Home";
    private const int cMaxSnapshotInHistory = 10;
    private const int cMaxConfigurations = 32;
    readonly IActionManager myActionManager;
    readonly IConfigurator myConfigurator;
    readonly Viewer.Impl.SnapshotOpener mySnapshotOpener;
    readonly IThreading myThreading;
    readonly IExternalLauncher myExtLauncher;

    public WelcomeScreen(
    [NotNull] Lifetime lifetime
    ,[NotNull] IHistoryManager historyMgr
    ,[NotNull] IConfigurator configurator
    ,IUiManager.ITabManager tabManager
    ,[NotNull] Viewer.Impl.SnapshotOpener snapshotOpener
    ,[NotNull] IActionManager actionManager
    ,[NotNull] IThreading threading
    , [NotNull] ITutorialManager tutorialManager
    , [NotNull] IExternalLauncher launcher
    )
    {
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      if (tabManager == null)
        throw new ArgumentNullException("tabManager");
      if (historyMgr == null) throw new ArgumentNullException("historyMgr");
      if (snapshotOpener == null)
        throw new ArgumentNullException("snapshotOpener");
      if (actionManager == null)
        throw new ArgumentNullException("actionManager");
      if (threading == null)
        throw new ArgumentNullException("threading");
      if (tutorialManager == null)
        throw new ArgumentNullException("tutorialManager");
      myConfigurator = configurator;
      mySnapshotOpener = snapshotOpener;
      myActionManager = actionManager;
      myThreading = threading;
      myExtLauncher = launcher;
      // One tab is created per component instance, and AddDispose disposes it when the lifetime
      // ends.
      IUiManager.ITab homeTab = tabManager.CreateTab();
      homeTab.Text.Value = new JetBrains.UI.RichText.RichText(cHomeTabName, new JetBrains.UI.RichText.TextStyle(FontStyle.Bold));
      homeTab.Icon.Value = JetBrains.dotTrace.Src.Viewer.Images.AuxThemedIcons.HomeHS.Id;
      homeTab.CanBeClosed.Value = false;
      homeTab.ShowSourceView.Value = false;
      lifetime.AddDispose(homeTab);

      WelcomeData welcomeData = new WelcomeData(JetBrains.dotTrace.Src.Viewer.Images.WelcomeThemedIcons.Logo.Id,
        "Welcome to dotTrace Profiler",
        "Profile a local or remote application, analyze snapshots, find new opportunities to improve your application"
        );

      // this is passed as the executor, so commands from the view model arrive in
      // LaunchNewProfile, EditAndLaunchProfile, Profile and Open below.
      var viewModel = new WelcomeScreenVM(lifetime, historyMgr, this, tutorialManager, CommonActions.DemoProfileConfiguration,
        welcomeData, cMaxConfigurations, cMaxSnapshotInHistory);

      AddWelcomeControl(homeTab.ContainerControl, viewModel);
    }

    /// <summary>WPF does not load under Mono: there the container (the Home tab) opens without the welcome control.</summary>
    internal static void AddWelcomeControl(Control container, WelcomeScreenVM viewModel)
    {
      // Only TypeLoadException and FileNotFoundException are swallowed; any other exception from
      // building the control propagates to the constructor.
      try { AddElementHost(container, viewModel); } catch (TypeLoadException) { } catch (System.IO.FileNotFoundException) { }
    }

    /// <summary>
    /// NoInlining keeps this a separate method, so the WPF types it uses are resolved when it is
    /// called inside the try block of AddWelcomeControl, where a load failure can be caught.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void AddElementHost(Control container, WelcomeScreenVM viewModel)
    {
      // Setting the view model as DataContext makes it the source for the control's bindings.
      var welcomeControl = new WelcomeScreenControl { DataContext = viewModel };

      var elementHost = new ElementHost { Child = welcomeControl, Dock = DockStyle.Fill };

      container.Controls.Add(elementHost);
    }

    public void LaunchNewProfile(ProfileGroup group)
    {
      // Both launch helpers receive the performance naming and behavior providers; Profile below
      // runs an existing configuration directly without them.
      CommonActions.LaunchNewProfile(myConfigurator, myExtLauncher, group, PerformanceNamingProvider.Instance,
                                     PerformanceBehaviorProvider.Instance);
    }

    public void EditAndLaunchProfile(ProfileConfiguration configuration)
    {
      CommonActions.EditAndLaunchProfile(myConfigurator, myExtLauncher, configuration,
                                         PerformanceNamingProvider.Instance, PerformanceBehaviorProvider.Instance);
    }

    public void Profile(ProfileConfiguration configuration)
    {
      CommonActions.Profile(myExtLauncher, configuration);
    }

    public void Open(FileSystemPath path, ProfileConfiguration configuration)
    {
      // With a path, the snapshot opens as non-temporary; with a null path, the OpenSnapshot
      // action runs instead. Both are passed through ExecuteOrQueue under the same name.
      if (path != null)
        myThreading.ExecuteOrQueue("Open Snapshot",()=>mySnapshotOpener.Open(path, isTemporary: false));
      else
        myThreading.ExecuteOrQueue("Open Snapshot",()=>myActionManager.ExecuteAction("OpenSnapshot"));
    }
  }
}
