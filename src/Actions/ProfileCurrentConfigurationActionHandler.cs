/*
 * Re-profiles the application of the open performance snapshot. The configuration recorded in the
 * snapshot's environment is rebuilt through the host manager. The action is enabled only when such
 * a configuration exists and its host options give no reason to disable re-profiling. Execute
 * passes that configuration to the shared edit-and-launch flow, together with the performance
 * naming and behavior providers.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Host.Configuration;
using JetBrains.Profiler.Host.Configuration.Options;
using JetBrains.Profiler.Snapshot.Interface.Section.Environment;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class ProfileCurrentConfigurationActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var snapshot = (PerformanceSnapshot)context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      var hostManager = context.GetComponent<IHostManager>();
      // When the context has no snapshot, there is no configuration, and the action is disabled.
      ProfileConfiguration configuration = snapshot == null ? null : snapshot.Environment.GetConfiguration(hostManager);

      return configuration != null && configuration.HostOptions.ReprofileDisableReason == ReprofileDisableReason.None;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var snapshot = (PerformanceSnapshot)context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      var configurator = context.GetComponent<IConfigurator>();
      var hostManager = context.GetComponent<IHostManager>();
      var externalLauncher = context.GetComponent<IExternalLauncher>();
      ProfileConfiguration configuration = snapshot == null ? null : snapshot.Environment.GetConfiguration(hostManager);

      // The configuration is null when the context has no snapshot or the environment yields no
      // configuration; in that case Execute does nothing.
      if (configuration != null)
      {
        CommonActions.EditAndLaunchProfile(configurator, externalLauncher, configuration, PerformanceNamingProvider.Instance, PerformanceBehaviorProvider.Instance);
      }
    }
  }
}
