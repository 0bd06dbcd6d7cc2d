/*
 * Handles the action that starts a new performance-profiling session: it takes the configurator
 * and external launcher from the action's data context and hands them, with the performance naming
 * and behavior providers, to the shared launch routine.
 */
namespace JetBrains.dotTrace.Actions {
    using JetBrains.ActionManagement;
    using JetBrains.Application;
    using JetBrains.Application.DataContext;
    using JetBrains.Profiler.Configurator;
    using JetBrains.Profiler.ExternalLauncher;
    using JetBrains.dotTrace.LaunchingServices;

    [ActionHandler]
    public class ProfileApplicationActionHandler : IActionHandler {
        /// <summary>
        /// Always reports success and never calls nextUpdate.
        /// </summary>
        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
            return true;
        }

        public void Execute(IDataContext context, DelegateExecute nextExecute) {
            IConfigurator configurator = context.GetComponent<IConfigurator>();
            CommonActions.LaunchNewProfile(configurator, context.GetComponent<IExternalLauncher>(), null, PerformanceNamingProvider.Instance, PerformanceBehaviorProvider.Instance);
        }
    }
}
