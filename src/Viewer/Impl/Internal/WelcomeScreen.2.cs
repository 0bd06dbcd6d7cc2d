#region

using System;
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Environment.Components;
using JetBrains.Threading;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Common;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.dotTrace.Viewer.Actions.OpenActions;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.Editor;
using JetBrains.Profiler.History;
using JetBrains.Profiler.HistoryUI;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.History.Impl;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler;
using JetBrains.UI.ActionsRevised;
using JetBrains.UI.CrossFramework;
using JetBrains.UI.Icons;
using JetBrains.UI.ToolWindowManagement;
using JetBrains.Util;

#endregion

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
    private readonly SnapshotOpener mySnapshotManager;
    private readonly IThreading myThreading;

    private readonly bool myIsInternalMode;

    public void LaunchNewProfile(ProfileGroup group)
    {
    }

    public void EditAndLaunchProfile(ProfileConfiguration configuration)
    {
    }

    public void Profile(ProfileConfiguration configuration)
    {
    }

    public void Open(FileSystemPath path, ProfileConfiguration configuration)
    {
      if (path != null)
        myThreading.ExecuteOrQueue("Open Snapshot", () => { mySnapshotManager.Open(path, null, "int"); });
      else
        myThreading.ExecuteOrQueue("Open Snapshot", () => { myActionManager.ExecuteAction<OpenSnapshotAction>(null); });
    }

    private static IDemoConfiguration GetDemoConfig(ProductSettingsLocation settings)
    {
      var sampleProfilerDir = settings.InstallDir.Combine("Demo");

      var newConfiguration =
        new ProfileConfiguration
        {
          HostParameters = new LocalHostParameters(),
          Argument = new StandaloneArgument
          {
            FileName = sampleProfilerDir.Combine(@"RayTraceDemo.exe").FullPath,
            WorkingDirectory = sampleProfilerDir.FullPath
          },
          Info = new PerformanceInfo
          {
            MeasureType = MeasureType.Sampling,
            MeterKind = MeterKind.Simple,
            EnableJitInlining = true,
            PrecisionMode = false,
            ReuseSameNameThreads = true,
            StartImmediately = true
          }
        };

      return new DemoConfiguration {Configuration = newConfiguration, Title = "RayTraceDemo.exe"};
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

      var newConfiguration = configurator.NewConfiguration("", group, null, namingProvider, behaviorProvider);
      return newConfiguration;
    }
  }

  [ToolWindowDescriptor(ProductNeutralId = "WelcomeScreen", Text = "Home", VisibilityPersistenceScope = ToolWindowVisibilityPersistenceScope.Global, Type = ToolWindowType.Tool, Icon = typeof(AuxThemedIcons.HomeHS), InitialDocking = ToolWindowInitialDocking.Left)]
  public class WelcomeScreenWindowDescriptor : ToolWindowDescriptor
  {
    private const string HomeTabName = "Home";

    public WelcomeScreenWindowDescriptor(IApplicationHost product, IWindowBranding branding)
      : base(product, branding)
    {
    }
  }

  [InternalAction]
  [Action("Welcome screen", Id = 4951)]
  public class WelcomeScreenWindowActionHandler : ActivateToolWindowActionHandler<WelcomeScreenWindowDescriptor>
  {
  }

  [ActionGroup(ActionGroupInsertStyles.OnlyWhenInsideParent)]
  public class IntoViewActionsMenu : IAction, IInsertLast<ViewActionGroup>
  {
    public IntoViewActionsMenu(WelcomeScreenWindowActionHandler welcomeScreenWindowActionHandler)
    {
    }
  }

  [ZoneMarker]
  public class ZoneMarker : IRequire<IInternalVisibilityZone>
  {
  }
}
