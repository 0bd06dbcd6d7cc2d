// Stand-in for the platform's tab actions (JetBrains.UI.ActionSystem.Actions): Next Tab, Previous Tab, Close Tab and
// Close All But This, which a tab strip offers and reaches by its shortcuts. They do nothing themselves: the program's
// handlers of their ids (SelectNextTab, SelectPrevTab, TabCloseThis, TabCloseAllButThis) do the work.
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.UI.ActionSystem.Actions
{
  public abstract class TabActionBase : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return false; }
    public void Execute(IDataContext context, DelegateExecute nextExecute) { }
  }

  [Action("Next Tab", IdeaShortcuts = new[] {"Alt+Right"}, VsShortcuts = new[] {"Alt+Right"})]
  public sealed class SelectNextTabAction : TabActionBase { }

  [Action("Previous Tab", IdeaShortcuts = new[] {"Alt+Left"}, VsShortcuts = new[] {"Alt+Left"})]
  public sealed class SelectPrevTabAction : TabActionBase { }

  [Action("Close Tab", IdeaShortcuts = new[] {"Control+F4"}, VsShortcuts = new[] {"Control+F4"})]
  public sealed class TabCloseThisAction : TabActionBase { }

  [Action("Close All But This", IdeaShortcuts = new[] {"Control+Shift+F4"}, VsShortcuts = new[] {"Control+Shift+F4"})]
  public sealed class TabCloseAllButThisAction : TabActionBase { }
}
