using System.IO;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.Profiler.Host.Configuration;

namespace JetBrains.dotTrace.LaunchingServices
{
  /// <summary>Starts profiling runs: the configurator asks what to run, the external launcher runs it.</summary>
  public static partial class CommonActions
  {
    /// <summary>Asks for a new configuration of the group (of the application type the user selects where none is given)
    /// and profiles it; nothing runs where the user cancels.</summary>
    public static void LaunchNewProfile([NotNull] IConfigurator configurator, [NotNull] IExternalLauncher launcher, [CanBeNull] ProfileGroup group,
                                        [CanBeNull] INamingProvider namingProvider, [CanBeNull] IBehaviorProvider behaviorProvider)
    {
      if (group == null)
      {
        group = configurator.SelectApplicationType("", namingProvider);
        if (group == null)
          return;
      }
      Profile(launcher, configurator.NewConfiguration("", group, null, namingProvider, behaviorProvider));
    }

    /// <summary>Offers the configuration again for the user to change, and profiles what the user accepts.</summary>
    public static void EditAndLaunchProfile([NotNull] IConfigurator configurator, [NotNull] IExternalLauncher launcher, [NotNull] ProfileConfiguration configuration,
                                            [CanBeNull] INamingProvider namingProvider, [CanBeNull] IBehaviorProvider behaviorProvider)
    {
      Profile(launcher, configurator.NewConfiguration("", ProfileGroup.Standalone, configuration, namingProvider, behaviorProvider));
    }

    public static void Profile([NotNull] IExternalLauncher launcher, [CanBeNull] ProfileConfiguration configuration)
    {
      if (configuration != null)
        launcher.Launch(configuration);
    }
  }

  /// <summary>The names the configurator shows for performance profiling.</summary>
  public sealed class PerformanceNamingProvider : INamingProvider
  {
    public static readonly PerformanceNamingProvider Instance = new PerformanceNamingProvider();
    public string Title { get { return "Profile Application"; } }
  }

  /// <summary>How a new performance run profiles.</summary>
  public sealed class PerformanceBehaviorProvider : IBehaviorProvider
  {
    public static readonly PerformanceBehaviorProvider Instance = new PerformanceBehaviorProvider();
    public string ProfilingType { get { return "Sampling"; } }
  }

  /// <summary>Where the launcher and the viewer are: the console profiler's build (ConsoleProfiler/bin/&lt;configuration&gt;
  /// under src, above the viewer's build output, of the viewer's configuration) and the viewer's own assembly.</summary>
  [ShellComponent]
  public class StrategyConstants
  {
    public StrategyConstants()
    {
      ViewerPath = typeof(StrategyConstants).Assembly.Location;
      var output = new DirectoryInfo(Path.GetDirectoryName(ViewerPath));
      for (var folder = output; folder != null; folder = folder.Parent)
      {
        LauncherFileName = Path.Combine(folder.FullName, "src", "ConsoleProfiler", "bin", output.Name, "ConsoleProfiler.exe");
        if (File.Exists(LauncherFileName))
          break;
      }
    }

    public string MonikerName { get { return "dotTrace"; } }
    public string ViewerPath { get; private set; }
    public string LauncherFileName { get; private set; }
  }
}
