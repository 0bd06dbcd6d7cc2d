// Stand-in for the platform's main-window action bars (JetBrains.Application.UI.ActionSystem.ActionBar): the main menu
// and toolbar of a standalone program, built with Windows Forms from the action groups its application trait names,
// their items enabled, checked, shown and titled as their actions' Update says on the focused control's data context.
using System;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.Environment;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.UI.Application;

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  [EnvironmentComponent]
  public class MainWindowActionBars
  {
    private readonly ActionManager myActionManager;

    public MainWindowActionBars(Lifetime lifetime, IStandaloneApplicationTrait trait, IMainWindow mainWindow, ActionManager actionManager)
    {
      myActionManager = actionManager;
      var form = (Form) mainWindow;
      var toolbar = new ToolStrip {Name = "MainToolbar", GripStyle = ToolStripGripStyle.Hidden};
      var menu = new MenuStrip {Name = "MainMenu"};
      Fill(toolbar.Items, trait.MainToolbarActionID, true);
      Fill(menu.Items, trait.MainMenuActionID, false);
      // Docking takes the last added first: the menu on top, the toolbar under it, the content below both.
      form.Controls.Add(toolbar);
      form.Controls.Add(menu);
      form.MainMenuStrip = menu;
      // The bars' own items follow the focused control a few times a second; submenus update as they open.
      var timer = new Timer {Interval = 250};
      timer.Tick += (sender, e) => { UpdateItems(toolbar.Items); UpdateItems(menu.Items); };
      timer.Start();
      lifetime.AddDispose(timer);
    }

    private void Fill(ToolStripItemCollection items, string groupId, bool toolbar)
    {
      foreach (var item in myActionManager.GetGroupItems(groupId))
      {
        var group = item as Type;
        var action = item as ActionEntry;
        if (item is Separator) items.Add(new ToolStripSeparator());
        else if (group != null) AddGroup(items, group, toolbar);
        else items.Add(CreateItem(action, toolbar));
      }
    }

    private void AddGroup(ToolStripItemCollection items, Type group, bool toolbar)
    {
      var attribute = (ActionGroupAttribute) Attribute.GetCustomAttribute(group, typeof(ActionGroupAttribute));
      var separated = (attribute.InsertStyles & ActionGroupInsertStyles.Separated) != 0;
      if (separated) items.Add(new ToolStripSeparator());
      if ((attribute.InsertStyles & ActionGroupInsertStyles.Submenu) != 0)
      {
        var submenu = toolbar ? (ToolStripDropDownItem) new ToolStripDropDownButton(attribute.Text) : new ToolStripMenuItem(attribute.Text);
        Fill(submenu.DropDownItems, ActionManager.IdOf(group), false);
        submenu.DropDownOpening += (sender, e) => UpdateItems(submenu.DropDownItems);
        items.Add(submenu);
      }
      else Fill(items, ActionManager.IdOf(group), toolbar);
      if (separated) items.Add(new ToolStripSeparator());
    }

    private ToolStripItem CreateItem(ActionEntry action, bool toolbar)
    {
      var item = toolbar ? (ToolStripItem) new ToolStripButton(action.Text) : new ToolStripMenuItem(action.Text);
      item.Tag = action;
      // A click runs its command inside the re-entrancy guard, as a shortcut does.
      item.Click += (sender, e) => JetBrains.Threading.ReentrancyGuard.Current.ExecuteOrQueue(action.Id, () => myActionManager.ExecuteAction(action.Id));
      var menuItem = item as ToolStripMenuItem;
      foreach (var shortcut in action.GetShortcuts(JetBrains.UI.ActionSystem.ShortcutManager.ShortcutScheme.Idea))
        if (menuItem != null && menuItem.ShortcutKeyDisplayString == null) menuItem.ShortcutKeyDisplayString = shortcut;
      return item;
    }

    /// <summary>Asks each action item's Update on the focused control's data context.</summary>
    private void UpdateItems(ToolStripItemCollection items)
    {
      Lifetimes.Using(lifetime =>
      {
        var context = myActionManager.DataContexts.CreateOnActiveControl(lifetime);
        foreach (ToolStripItem item in items)
        {
          var action = item.Tag as ActionEntry;
          if (action == null) continue;
          var presentation = new CheckedActionPresentation {Text = action.Text};
          item.Enabled = action.Update(context, presentation);
          item.Available = presentation.Visible;
          item.Text = presentation.Text;
          var button = item as ToolStripButton;
          var menuItem = item as ToolStripMenuItem;
          if (menuItem != null && action.IsCheckable) menuItem.Checked = presentation.Checked;
          if (button != null && action.IsCheckable) button.Checked = presentation.Checked;
        }
      });
    }
  }
}
