/*
 * Binds a checkable action to the filters manager's ShowRelativeBacktraces flag: Update copies the
 * flag into the check state and always enables the action, and Execute inverts it.
 */
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Application.Components;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class ToggleBacktracesModeActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      IFiltersManager filtersManager = context.GetComponent<IFiltersManager>();
      ((CheckedActionPresentation) presentation).Checked = filtersManager.ShowRelativeBacktraces.Value;
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IFiltersManager filtersManager = context.GetComponent<IFiltersManager>();
      // The current value is read before it is written, so each execution flips the flag exactly
      // once.
      filtersManager.ShowRelativeBacktraces.SetValue(!filtersManager.ShowRelativeBacktraces.Value);
    }
  }
}
