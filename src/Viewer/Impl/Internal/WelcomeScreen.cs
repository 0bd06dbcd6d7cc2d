/*
 * Backs the home tool window: a welcome-screen executor that sends open requests to the snapshot
 * opener or to the open-snapshot action, and a descriptor that registers a floating tool window
 * titled Home, which shows the welcome control (where WPF loads). Launch and profile requests are
 * accepted but do nothing. A helper describes a demo run of RayTraceDemo.exe from the install's
 * Demo folder, sampled with wall time.
 */
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Profiler;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.Host.Configuration;
using JetBrains.Profiler.History;
using JetBrains.Profiler.History.Impl;
using JetBrains.Profiler.HistoryUI;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Info;
using JetBrains.UI.Icons;
using JetBrains.Util;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Environment.Components;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.dotTrace.Viewer.Actions.OpenActions;

namespace JetBrains.dotTrace.Viewer.Impl.Internal
{
  [ShellComponent]
  internal sealed class WelcomeScreen : IWelcomeScreenActionsExecutor
  {
    private const int cMaxSnapshotInHistory = 10;
    private const int cMaxConfigurations = 32;
    private const string cTitle = "Welcome to dotTrace Profiler";
    private const string cSubTitle = "Profile a local or remote application, analyze snapshots, find new opportunities to improve your application";
    private readonly IActionManager myActionManager;
    [CanBeNull]
    private readonly IConfigurator myConfigurator;
    private readonly SnapshotOpener mySnapshotOpener;
    private readonly IThreading myThreading;
    private readonly bool myIsInternalMode;

    /// <summary>Registers the Home tool window: the welcome control on the history, the tutorials and the demo profile.</summary>
    public WelcomeScreen(Lifetime lifetime, IHistoryManager historyManager, IConfigurator configurator, SnapshotOpener snapshotOpener,
      IActionManager actionManager, IThreading threading, ITutorialManager tutorialManager, ProductSettingsLocation settings,
      ProductConfigurations configurations, ToolWindowManager toolWindowManager, WelcomeScreenWindowDescriptor descriptor)
    {
      myActionManager = actionManager;
      myConfigurator = configurator;
      mySnapshotOpener = snapshotOpener;
      myThreading = threading;
      myIsInternalMode = configurations.IsInternalMode();
      var viewModel = new WelcomeScreenVM(lifetime, historyManager, this, tutorialManager, GetDemoConfig(settings).Configuration,
        new WelcomeData(WelcomeThemedIcons.Logo.Id, cTitle, cSubTitle), cMaxConfigurations, cMaxSnapshotInHistory);
      toolWindowManager.Register(lifetime, descriptor, windowLifetime =>
      {
        var content = new Panel {Dock = DockStyle.Fill, Name = "WelcomeScreen"};
        dotTrace.Impl.WelcomeScreen.AddWelcomeControl(content, viewModel);
        return content;
      });
    }

    public void LaunchNewProfile(ProfileGroup group)
    {
    }

    public void EditAndLaunchProfile(ProfileConfiguration configuration)
    {
    }

    public void Profile(ProfileConfiguration configuration)
    {
    }

    /// <summary>
    /// The configuration is ignored; with a path the file goes to SnapshotOpener.Open, and with
    /// null the open-snapshot action runs. Both go through ExecuteOrQueue rather than running
    /// directly, which matters because SnapshotOpener.Open asserts dispatcher access and a
    /// reentrancy guard.
    /// </summary>
    public void Open(FileSystemPath path, ProfileConfiguration configuration)
    {
      if (path != null)
        IThreadingEx.ExecuteOrQueue(myThreading, "Open Snapshot", () => mySnapshotOpener.Open(path));
      else
        IThreadingEx.ExecuteOrQueue(myThreading, "Open Snapshot", () => ActionManagerEx.ExecuteAction<OpenSnapshotAction>(myActionManager));
    }

    /// <summary>
    /// Builds the demo profile from the install directory: the executable is Demo/RayTraceDemo.exe,
    /// its working directory is the Demo folder, and it runs on the local host.
    /// </summary>
    private static IDemoConfiguration GetDemoConfig(ProductSettingsLocation settings)
    {
      var installDir = settings.InstallDir;
      var demoDir = installDir.Combine("Demo");

      var profileConfig = new ProfileConfiguration
      {
        HostParameters = new LocalHostParameters(),
        Argument = new StandaloneArgument
        {
          FileName = demoDir.Combine("RayTraceDemo.exe").FullPath,
          WorkingDirectory = demoDir.FullPath
        },
        Info = new PerformanceInfo
        {
          MeasureType = MeasureType.Wall,
          MeterKind = MeterKind.Sample,
          EnableJitInlining = true,
          PrecisionMode = false,
          ReuseSameNameThreads = true,
          StartImmediately = true
        }
      };

      return new DemoConfiguration
      {
        Configuration = profileConfig,
        Title = "RayTraceDemo.exe"
      };
    }

    [CanBeNull]
    private static ProfileConfiguration CreateNewProfile(IConfigurator configurator, [CanBeNull] ProfileGroup group, [CanBeNull] INamingProvider namingProvider, [CanBeNull] IBehaviorProvider behaviorProvider)
    {
      if (group == null)
      {
        group = configurator.SelectApplicationType("", namingProvider);
        if (group == null)
          return null;
      }

      return configurator.NewConfiguration("", group, null, namingProvider, behaviorProvider);
    }
  }


  /// <summary>
  /// Registers the tool window with a product-neutral id, the Home caption and toolbar icon,
  /// floating when first shown, with visibility remembered per active solution configuration.
  /// </summary>
  [ToolWindowDescriptor(
    ProductNeutralId = "WelcomeScreen",
    Text = HomeTabName,
    VisibilityPersistenceScope = ToolWindowVisibilityPersistenceScope.ActiveSolutionConfiguration,
    Type = ToolWindowType.Usual,
    Icon = typeof(DotTraceToolbarThemedIcons.HomeHS),
    InitialDocking = ToolWindowInitialDocking.Floating)]
  public class WelcomeScreenWindowDescriptor : ToolWindowDescriptor
  {
    public WelcomeScreenWindowDescriptor(IApplicationHost product, JetBrains.Application.BuildScript.Application.IWindowBranding branding)
      : base(product, branding)
    {
    }

    /// <summary>
    /// Must stay a constant because the attribute above uses it as Text.
    /// </summary>
    private const string HomeTabName = "Home";
  }
}
