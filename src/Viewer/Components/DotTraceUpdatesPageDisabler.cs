/*
 * Shell component whose only work is, on construction, setting the updates page's IsEnabled
 * property to false.
 */
using JetBrains.Application;
using JetBrains.UI.Updates;

namespace JetBrains.dotTrace.Viewer.Components 
{
  [ShellComponent]
  public class DotTraceUpdatesPageDisabler
  {
    public DotTraceUpdatesPageDisabler(UpdatesPageComponent updatesPageComponent)
    {
      updatesPageComponent.IsEnabled.Value = false;
    }
  }
}
