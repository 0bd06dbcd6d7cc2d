/*
 * Tests that keys and clicks sent through XInput to the main window are caught by the shortcut
 * manager before the focused control sees them. KeysReaching records every key that gets through
 * to a control. Probe.Focus sets the text that decides which probe actions are enabled. Probe.Log
 * shows which action ran, so each test checks both what ran and what reached the control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>Keys and clicks pressed on the display reach the main window's message filter, the shortcut manager.</summary>
  public class ShortcutTests
  {
    /// <summary>
    /// The returned list keeps filling after return, each time KeyDown fires on the control.
    /// </summary>
    private static List<Keys> KeysReaching(Control control)
    {
      var keys = new List<Keys>();
      control.KeyDown += (sender, e) => keys.Add(e.KeyCode);
      return keys;
    }

    [Fact]
    public void AShortcutPressedInTheMainWindowRunsItsActionOnTheFocusedControlsData()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var keys = KeysReaching(Probe.Focus(viewer, "tree"));
        XInput.Press(viewer.MainWindow, "Control_L", "Shift_L", "F9");
        Assert.Equal(new[] {"probe tree"}, Probe.Log);
        // The enabled action takes the shortcut, so F9 never reaches the box.
        Assert.DoesNotContain(Keys.F9, keys);
      });
    }

    [Fact]
    public void TheShortcutOfADisabledActionGoesOnToTheFocusedControl()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var keys = KeysReaching(Probe.Focus(viewer, ""));
        // Right Control matches the shortcut too. Empty text disables ProbeAction, so the whole
        // chord passes on to the box.
        XInput.Press(viewer.MainWindow, "Control_R", "Shift_L", "F9");
        Assert.Empty(Probe.Log);
        Assert.Contains(Keys.F9, keys);
      });
    }

    [Fact]
    public void ADoubleShortcutRunsOnItsSecondKeysAndAnotherSecondKeyReplaysTheFirst()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var box = Probe.Focus(viewer, "tree");
        var keys = KeysReaching(box);
        // Ctrl+K alone only starts the double shortcut: nothing runs and K is held back.
        XInput.Press(viewer.MainWindow, "Control_L", "k");
        Assert.Empty(Probe.Log);
        Assert.DoesNotContain(Keys.K, keys);
        XInput.Press(viewer.MainWindow, "Control_L", "j");
        // The handler logs first, then hands on to the action, which logs with the box's text.
        Assert.Equal(new[] {"handled", "double tree"}, Probe.Log);
        Assert.DoesNotContain(Keys.J, keys);

        Probe.Log.Clear();
        XInput.Press(viewer.MainWindow, "Control_L", "k");
        // A second key that does not complete the shortcut makes the held Ctrl+K be replayed to
        // the box, and the typed x lands in its text.
        XInput.Press(viewer.MainWindow, "x");
        Assert.Empty(Probe.Log);
        Assert.Contains(Keys.K, keys);
        Assert.EndsWith("x", box.Text);
      });
    }

    [Fact]
    public void EscapeRunsTheEscapeActionWhereNoBoundActionIsEnabledElseReachesTheControl()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var keys = KeysReaching(Probe.Focus(viewer, "escape"));
        // With the text "escape", the bound Escape action is disabled (it needs "bound"), so the
        // escape action runs instead.
        XInput.Press(viewer.MainWindow, "Escape");
        Assert.Equal(new[] {"escape"}, Probe.Log);
        Assert.DoesNotContain(Keys.Escape, keys);

        keys = KeysReaching(Probe.Focus(viewer, "tree"));
        // With the text "tree", neither escape action is enabled, so the key reaches the box.
        XInput.Press(viewer.MainWindow, "Escape");
        Assert.Empty(Probe.Log);
        Assert.Contains(Keys.Escape, keys);

        // A key after an input method's composition key (229) is read as a shortcut again.
        var box = Probe.Focus(viewer, "escape");
        // 0x100 is WM_KEYDOWN. The message goes straight to the shortcut manager's filter, not
        // through input.
        var composition = Message.Create(box.Handle, 0x100, (System.IntPtr) 229, System.IntPtr.Zero);
        viewer.Get<JetBrains.dotTrace.Components.DotTraceShortcutsHandler>().PreFilterMessage(ref composition);
        XInput.Press(viewer.MainWindow, "Escape");
        Assert.Equal(new[] {"escape"}, Probe.Log);

        // The viewer's Escape command runs what the Escape key is bound to.
        Probe.Focus(viewer, "bound");
        var menu = (ToolStripMenuItem) viewer.MainWindow.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "&Probe");
        // The item is found by the text the viewer gives it, under the probe submenu.
        menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Esacape").PerformClick();
        Assert.Equal(new[] {"bound"}, Probe.Log);
      });
    }

    [Fact]
    public void AMouseClickShortcutRunsItsActionOnItsButtonOnly()
    {
      ViewerUnderTest.Run(viewer =>
      {
        Probe.Focus(viewer, "tree").Multiline = true;
        // Away from the screen's origin, so that the click's point in the control clicked is not its point on the screen.
        viewer.MainWindow.Bounds = new System.Drawing.Rectangle(500, 400, 400, 300);
        // Button 1 has no shortcut bound, and button 2 is the middle click that ClickProbeAction
        // is bound to.
        XInput.Click(viewer.MainWindow, 1);
        Assert.Empty(Probe.Log);
        XInput.Click(viewer.MainWindow, 2);
        Assert.Equal(new[] {"click"}, Probe.Log);
      });
    }
  }
}

