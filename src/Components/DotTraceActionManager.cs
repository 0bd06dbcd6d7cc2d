/*
 * Registers the base ActionManager as a shell component in every program configuration and adds no
 * behavior of its own. The constructor only hands the lifetime, product configurations, data
 * contexts, shell locks and activity tracking to the base class.
 */
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.ActivityTrackingNew;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.DataFlow;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent(ProgramConfigurations.ALL)]
  public class DotTraceActionManager : ActionManager
  {
    public DotTraceActionManager([NotNull] Lifetime lifetime,
                                 [NotNull] ProductConfigurations productConfigurations,
                                 [NotNull] DataContexts dataContexts,
                                 IShellLocks shellLocks,
                                 IActivityTracking activityTracking)
      : base(lifetime, productConfigurations, dataContexts, shellLocks, activityTracking)
    {
    }
  }
}
