/*
 * A checkable menu item that flips the filters manager's ShowRelativeBacktraces setting. Update
 * always enables the item and mirrors the current value in its check mark. Execute writes the
 * negated value, so each run switches relative backtraces on or off.
 */
using System;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Toggle Backtraces Mode", Id = 7588)]
	[InternalAction()]
	public class ToggleBacktracesModeActionHandler : ICheckableAction
	{
        public bool Update(IDataContext context, CheckedActionPresentation presentation)
		{
		    IFiltersManager manager = context.GetComponent<IFiltersManager>();
            presentation.Checked = manager.ShowRelativeBacktraces.Value;
		    return true;
		}
		
        public void Execute(IDataContext context)
        {
            IFiltersManager manager = context.GetComponent<IFiltersManager>();
		    manager.ShowRelativeBacktraces.SetValue(!manager.ShowRelativeBacktraces.Value);
		}
    }
}
