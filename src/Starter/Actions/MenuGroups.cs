/*
 * Defines the main menu and main toolbar action groups. DotTraceApplicationTrait refers to them by
 * their class names.
 */
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;


namespace JetBrains.dotTrace.Starter.Actions
{
  [ActionGroup(ActionGroupInsertStyles.Embedded, Text = "Main menu", Id = 3576)]
  public class DotTraceMainMenuGroup : IAction
  {
  }

  [ActionGroup(ActionGroupInsertStyles.Embedded, Text = "Main toolbar", Id = 7873)]
  public class DotTraceMainToolbarGroup : IAction
  {
  }
}
