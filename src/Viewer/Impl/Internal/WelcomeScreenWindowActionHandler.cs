/*
 * Internal action, id 1412, that activates the Home tool window described by
 * WelcomeScreenWindowDescriptor; all behaviour comes from the generic base handler.
 */
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.dotTrace.Viewer.Impl.Internal
{
  [Action("Welcome screen", Id = 1412)]
  [InternalAction]
  public class WelcomeScreenWindowActionHandler : ActivateToolWindowActionHandler<WelcomeScreenWindowDescriptor>
  {
  }
}
