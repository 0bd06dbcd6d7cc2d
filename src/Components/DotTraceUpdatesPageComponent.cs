/*
 * Shell component that registers the updates options page by passing its lifetime, option pages
 * list and updates manager straight to UpdatesPageComponent, adding no behavior of its own.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.UI.Options;
using JetBrains.UI.Updates;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent]
  public class DotTraceUpdatesPageComponent : UpdatesPageComponent
  {
    public DotTraceUpdatesPageComponent([NotNull] Lifetime lifetime, [NotNull] IOptionPagesList optionPagesList, [NotNull] UpdatesManager updatesManager)
      : base(lifetime, optionPagesList, updatesManager)
    {
    }
  }
}
