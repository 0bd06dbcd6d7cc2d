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
      IFiltersManager component = context.GetComponent<IFiltersManager>();
      ((CheckedActionPresentation) presentation).Checked = component.ShowRelativeBacktraces.Value;
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IFiltersManager component = context.GetComponent<IFiltersManager>();
      component.ShowRelativeBacktraces.SetValue(!component.ShowRelativeBacktraces.Value);
    }
  }
}
