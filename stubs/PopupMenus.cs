// Stand-in for the platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu): a small borderless window at
// the mouse pointer that lists the items under their caption; picking an enabled item (a click, or Enter on the focused
// one) closes it and runs the item's action, Escape or another window's activation closes it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.UI.Controls;
using JetBrains.DataFlow;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.Application.UI.Controls
{
  /// <summary>The caption a popup shows.</summary>
  public class WindowlessControlAutomation
  {
    private WindowlessControlAutomation(string text) { Text = text; }
    public string Text { get; private set; }
    public static WindowlessControlAutomation Create(string text) { return new WindowlessControlAutomation(text); }
  }
}

namespace JetBrains.Application.UI.Controls.JetPopupMenu
{
  /// <summary>How an item shows: one that can be picked, one that cannot, a line of information, a separator.</summary>
  public enum MenuItemStyle { Enabled, Disabled, Info, Separator }

  /// <summary>How keys pick an item: <c>Statefull</c> moves to the next pickable item starting with the letter typed.</summary>
  public enum KeyboardAccelerationFlags { None, Statefull }

  public class SimpleMenuItem
  {
    public SimpleMenuItem(string text, IconId icon, Action action)
    {
      Text = text;
      Action = action;
      Style = MenuItemStyle.Enabled;
    }

    public string Text { get; private set; }
    public Action Action { get; private set; }
    public MenuItemStyle Style { get; set; }
    public RichText Tooltip { get; set; }

    public static SimpleMenuItem CreateSeparator() { return new SimpleMenuItem("", null, () => { }) {Style = MenuItemStyle.Separator}; }
  }

  public class JetPopupMenu
  {
    public JetPopupMenu()
    {
      KeyboardAcceleration = new Property<KeyboardAccelerationFlags>("KeyboardAcceleration");
      Caption = new Property<WindowlessControlAutomation>("Caption");
      Items = new SimpleMenuItem[0];
    }

    public IProperty<KeyboardAccelerationFlags> KeyboardAcceleration { get; private set; }
    public IProperty<WindowlessControlAutomation> Caption { get; private set; }
    public IList<SimpleMenuItem> Items { get; private set; }

    public void SetItems(SimpleMenuItem[] items) { Items = items; }
  }

  [ShellComponent]
  public class JetPopupMenus
  {
    public JetPopupMenu Create() { return new JetPopupMenu(); }

    /// <summary>Shows the menu at the mouse pointer, over the active window.</summary>
    public void Show(JetPopupMenu menu)
    {
      new MenuForm(menu).Show(Form.ActiveForm);
    }
  }

  /// <summary>The window of a popup menu (named <c>JetPopupMenu</c>): a caption, then a button for each item that can be
  /// picked, a grey label for each other item.</summary>
  internal sealed class MenuForm : Form
  {
    private readonly FlowLayoutPanel myPanel = new FlowLayoutPanel {FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true,
      AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(2)};
    private readonly ToolTip myToolTip = new ToolTip();

    public MenuForm(JetPopupMenu menu)
    {
      Name = "JetPopupMenu";
      FormBorderStyle = FormBorderStyle.FixedSingle;
      ControlBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Location = Cursor.Position;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      KeyPreview = true;
      if (menu.Caption.Value != null)
        myPanel.Controls.Add(new Label {Text = menu.Caption.Value.Text, AutoSize = true, Font = new Font(Font, FontStyle.Bold)});
      foreach (var item in menu.Items)
        myPanel.Controls.Add(CreateRow(item));
      Controls.Add(myPanel);
      KeyDown += (sender, e) =>
      {
        if (e.KeyCode == Keys.Escape) Close();
        else if (e.KeyCode == Keys.Return) Pick();
        else if (menu.KeyboardAcceleration.Value == KeyboardAccelerationFlags.Statefull && e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) FocusNext((char) e.KeyCode);
      };
      Deactivate += (sender, e) => Close();
      Disposed += (sender, e) => myToolTip.Dispose();
    }

    private Control CreateRow(SimpleMenuItem item)
    {
      if (item.Style == MenuItemStyle.Separator)
        return new Label {AutoSize = false, Height = 2, BorderStyle = BorderStyle.Fixed3D, Anchor = AnchorStyles.Left | AnchorStyles.Right};
      if (item.Style == MenuItemStyle.Info)
        return new Label {Text = item.Text, AutoSize = true, ForeColor = SystemColors.GrayText, Padding = new Padding(3)};
      var button = new Button {Text = item.Text, AutoSize = true, FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft,
        Enabled = item.Style != MenuItemStyle.Disabled, Anchor = AnchorStyles.Left | AnchorStyles.Right};
      button.FlatAppearance.BorderSize = 0;
      if (item.Tooltip != null) myToolTip.SetToolTip(button, item.Tooltip.Text);
      button.Click += (sender, e) =>
      {
        Close();
        item.Action();
      };
      return button;
    }

    /// <summary>Picks the item whose button has the focus.</summary>
    private void Pick()
    {
      var focused = myPanel.Controls.OfType<Button>().FirstOrDefault(b => b.Focused);
      if (focused != null) focused.PerformClick();
    }

    private void FocusNext(char letter)
    {
      var buttons = myPanel.Controls.OfType<Button>().Where(b => b.Enabled).ToList();
      var start = buttons.FindIndex(b => b.Focused);
      var next = buttons.Skip(start + 1).Concat(buttons.Take(start + 1)).FirstOrDefault(b => char.ToUpperInvariant(b.Text.FirstOrDefault()) == letter);
      if (next != null) next.Focus();
    }
  }
}
