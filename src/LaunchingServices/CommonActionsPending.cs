// Placeholder for the profiling commands that the profile-from-viewer issue writes (CommonActions.cs): only the names the
// welcome screen calls, doing nothing, so that the Home tab builds before that issue is merged. Delete this file when it is.
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.Profiler.Host.Configuration;

namespace JetBrains.dotTrace.LaunchingServices
{
  public static partial class CommonActions
  {
    public static void LaunchNewProfile(IConfigurator configurator, IExternalLauncher launcher, ProfileGroup group, INamingProvider namingProvider, IBehaviorProvider behaviorProvider) { }
    public static void EditAndLaunchProfile(IConfigurator configurator, IExternalLauncher launcher, ProfileConfiguration configuration, INamingProvider namingProvider, IBehaviorProvider behaviorProvider) { }
    public static void Profile(IExternalLauncher launcher, ProfileConfiguration configuration) { }
  }

  public sealed class PerformanceNamingProvider : INamingProvider { public static readonly PerformanceNamingProvider Instance = new PerformanceNamingProvider(); }
  public sealed class PerformanceBehaviorProvider : IBehaviorProvider { public static readonly PerformanceBehaviorProvider Instance = new PerformanceBehaviorProvider(); }
}
