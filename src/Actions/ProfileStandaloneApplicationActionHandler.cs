/*
 * Starts a new performance profiling session for a standalone application. Update always enables
 * the action. Execute resolves the configurator and the external launcher and passes them,
 * together with the performance naming and behavior singletons, to CommonActions.LaunchNewProfile.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.dotTrace.LaunchingServices;

namespace JetBrains.dotTrace.Actions
{
  /// <summary>
  /// Profiles the standalone application
  /// </summary>
  [ActionHandler]
  public class ProfileStandaloneApplicationActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IConfigurator configurator = context.GetComponent<IConfigurator>();
      IExternalLauncher launcher = context.GetComponent<IExternalLauncher>();
      CommonActions.LaunchNewProfile(configurator, launcher, null, PerformanceNamingProvider.Instance, PerformanceBehaviorProvider.Instance);
    }
  }
}
