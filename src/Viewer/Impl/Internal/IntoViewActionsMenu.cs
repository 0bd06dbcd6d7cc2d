/*
 * Embedded action group placed last in the View group; its constructor takes the welcome-screen
 * action handler as its one parameter.
 */
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.dotTrace.Viewer.Impl.Internal;

namespace JetBrains.dotTrace.Viewer.Impl.Internal
{
  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class IntoViewActionsMenu : IAction, IInsertLast<ViewActionGroup>
  {
    public IntoViewActionsMenu(WelcomeScreenWindowActionHandler welcomeScreenWindowActionHandler)
    {
    }
  }
}
