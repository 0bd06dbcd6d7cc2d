// Stand-in for the platform's action system (JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu):
// the attributes and contracts of actions and action groups.
using System;

namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu
{
  public interface IAction { }

  [Flags]
  public enum ActionGroupInsertStyles { None = 0, Embedded = 1, Submenu = 2, Separated = 4 }

  [AttributeUsage(AttributeTargets.Class)]
  public class ActionGroupAttribute : Attribute
  {
    public ActionGroupAttribute(ActionGroupInsertStyles insertStyles = ActionGroupInsertStyles.None) { InsertStyles = insertStyles; }
    public ActionGroupInsertStyles InsertStyles { get; private set; }
    public string Text { get; set; }
    public int Id { get; set; }
  }
}
