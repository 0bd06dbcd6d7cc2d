/*
 * Checks how the action system builds the main menu and toolbar, and how the action manager runs
 * actions. Many tests use the Probe actions: Probe.Focus sets the text their updates react to, and
 * Probe.Log records their runs. Item finds an item by its exact text and throws unless exactly one
 * matches. OpenProbeMenu and Open show a drop-down so its items are updated, and Texts lists the
 * item texts with "-" for separators. Other tests open sample.dtp and check the viewer's own
 * menus, the clicks on them and the internal menu.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapshotsManagement;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The main menu and toolbar the action system builds into the main window, and the action manager's calls.</summary>
  public class MenuTests
  {
    private static ToolStripItem Item(ToolStripItemCollection items, string name)
    {
      return items.Cast<ToolStripItem>().Single(i => i.Text == name);
    }

    private static ToolStripMenuItem OpenProbeMenu(ViewerUnderTest viewer)
    {
      var menu = (ToolStripMenuItem) Item(viewer.MainWindow.MainMenuStrip.Items, "&Probe");
      // Hiding first makes ShowDropDown open the menu anew, so its items reflect the focus just
      // set.
      menu.HideDropDown();
      menu.ShowDropDown();
      return menu;
    }

    [Fact]
    public void TheMainMenuShowsTheInsertedGroupsItemsInOrderAsTheirUpdateSaysAndRunsThemOnClick()
    {
      ViewerUnderTest.Run(viewer =>
      {
        Probe.Focus(viewer, "checked");
        var items = OpenProbeMenu(viewer).DropDownItems;
        // The empty strings are the separators that the lambda maps to "".
        Assert.Equal(new[] {"Run &Probe", "", "", "Checked probe", "Double probe", "", "Probe checked", "Esacape"},
                     items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "" : i.Text));
        Assert.True(Item(items, "Run &Probe").Enabled);
        Assert.Equal("Control+Shift+F9", ((ToolStripMenuItem) Item(items, "Run &Probe")).ShortcutKeyDisplayString);
        Assert.True(((ToolStripMenuItem) Item(items, "Checked probe")).Checked);

        Probe.Focus(viewer, "");
        items = OpenProbeMenu(viewer).DropDownItems;
        Assert.False(Item(items, "Run &Probe").Enabled);
        Assert.False(((ToolStripMenuItem) Item(items, "Checked probe")).Checked);
        // With an empty focus, the item whose text is built from the focus reads "Probe " and
        // stays available.
        Assert.True(Item(items, "Probe ").Available);

        Probe.Focus(viewer, "hide");
        items = OpenProbeMenu(viewer).DropDownItems;
        Assert.False(Item(items, "Probe hide").Available);
        Item(items, "Run &Probe").PerformClick();
        // The click runs the command with the current focus, so the log holds the lower-case
        // "probe hide".
        Assert.Equal(new[] {"probe hide"}, Probe.Log);
      });
    }

    [Fact]
    public void TheToolbarShowsTheGroupsInsertedFirstAndFollowsTheFocusedControl()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var toolbar = viewer.MainWindow.Controls.OfType<ToolStrip>().Single(t => !(t is MenuStrip));
        var probe = Item(toolbar.Items, "Run &Probe");
        var check = (ToolStripButton) Item(toolbar.Items, "Checked probe");
        // The checked probe button follows Run Probe directly on the toolbar.
        Assert.Equal(toolbar.Items.IndexOf(probe) + 1, toolbar.Items.IndexOf(check));
        Probe.Focus(viewer, "");
        // The toolbar follows the focus asynchronously, so the test pumps for up to 2000 ms.
        ViewerUnderTest.PumpUntil(() => !probe.Enabled, 2000);
        Assert.False(probe.Enabled);
        Probe.Focus(viewer, "checked");
        ViewerUnderTest.PumpUntil(() => probe.Enabled && check.Checked, 2000);
        Assert.True(probe.Enabled && check.Checked);
      });
    }

    private static string[] Texts(ToolStripItemCollection items)
    {
      return items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text).ToArray();
    }

    private static ToolStripMenuItem Open(ToolStripItemCollection items, string name)
    {
      var menu = (ToolStripMenuItem) Item(items, name);
      menu.ShowDropDown();
      return menu;
    }

    [Fact]
    public void TheViewersOwnGroupsBuildTheMainMenuInOrderWithoutTheInternalMenu()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var top = viewer.MainWindow.MainMenuStrip.Items;
        // The View menu is opened before the top-level texts are read. All opened drop-downs are
        // hidden at the end.
        var view = Open(top, "&View").DropDownItems;
        Assert.Equal(new[] {"&File", "&Edit", "&View", "&Help", "&Probe"}, Texts(top));
        Assert.Equal(new[] {"Open Snapshot", "Export Snapshot...", "Close Snapshot", "-", "Compare Snapshots", "-", "Exit"}, Texts(Open(top, "&File").DropDownItems));
        Assert.Equal(new[] {"Add Filter for Node", "Adjust Time", "-", "Copy Signature", "Copy Subtree", "Bookmarks", "Find Function", "Open in Visual Studio", "-", "Mark Assembly as System"}, Texts(Open(top, "&Edit").DropDownItems));
        Assert.Equal(new[] {"Open in new tab", "Navigate", "-", "Show &Calls Consuming 0%", "-", "Toggle Folding on a Subtree", "Collapse Callees", "Quick Info", "&Options...", "Debug Properties", "-",
                            "Sample Window", "Snapshot Overview", "Source View", "Subsystem Bar"}, Texts(view));
        Assert.Equal(new[] {"OpenNewTab", "OpenNewTabMerged", "OpenNewMultirootPublicFunctionsTab"}, Texts(Open(view, "Open in new tab").DropDownItems));
        Assert.Equal("&Next My Code Call", Texts(Open(view, "Navigate").DropDownItems)[0]);
        Assert.Equal(new[] {"License Information...", "Submit Feedback...", "Product Page", "&About...", "-", "Online Help", "-", "Show &Log"}, Texts(Open(top, "&Help").DropDownItems));
        var toolbar = viewer.MainWindow.Controls.OfType<ToolStrip>().Single(t => !(t is MenuStrip));
        Assert.Equal(new[] {"Open Snapshot", "Export Snapshot...", "Show &Calls Consuming 0%"}, Texts(toolbar.Items).Take(3));
        foreach (var menu in view.Cast<ToolStripItem>().Concat(top.Cast<ToolStripItem>()).OfType<ToolStripMenuItem>()) menu.HideDropDown();
      }, OpenSnapshotTests.Data("sample.dtp"));
    }

    [Fact]
    public void AClickOnAMenuItemOrAToolbarButtonRunsItsCommandAndTheItemShowsTheTextItsUpdateSets()
    {
      var path = OpenSnapshotTests.Data("sample.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        var top = viewer.MainWindow.MainMenuStrip.Items;
        var toolbar = viewer.MainWindow.Controls.OfType<ToolStrip>().Single(t => !(t is MenuStrip));
        // Open Snapshot runs inside the re-entrancy guard from a toolbar button as from a menu item.
        FileCommandTests.AnswerWhile(() => Item(toolbar.Items, "Open Snapshot").PerformClick(), path);
        // The toolbar button opened the file given to the dialog.
        Assert.Equal(path, OpenSnapshotTests.Current(viewer).IndexFile.FullPath);
        viewer.Get<ISnapshotManager>().Close();
        FileCommandTests.AnswerWhile(() => Item(Open(top, "&File").DropDownItems, "Open Snapshot").PerformClick(), path);
        ((ToolStripMenuItem) Item(top, "&File")).HideDropDown();
        Assert.Equal(path, OpenSnapshotTests.Current(viewer).IndexFile.FullPath);
        var view = Lifetimes.Using(lifetime => viewer.Get<ActionManager>().DataContexts.CreateOnActiveControl(lifetime).GetData(PerformanceDataConstants.SnapshotView));
        // The first child of the root's first child, which is a call in Sample.dll.
        view.FocusedNode = view.FocusedNode.Children.First().Children.First();
        Item(Open(top, "&Edit").DropDownItems, "Filter functions from assembly 'Sample.dll'").PerformClick();
        // After the click, the last Edit item offers to undo the marking.
        Assert.Equal("Don't filter functions from assembly 'Sample.dll'", Texts(Open(top, "&Edit").DropDownItems).Last());
        ((ToolStripMenuItem) Item(top, "&Edit")).HideDropDown();

        var zero = (ToolStripButton) Item(toolbar.Items, "Show &Calls Consuming 0%");
        ViewerUnderTest.PumpUntil(() => zero.Checked, 2000);
        zero.PerformClick();
        // The button starts checked and clicking it turns FilterZeroPercent on, so the button is
        // checked while that filter is off.
        Assert.True(viewer.Get<IFiltersManager>().FilterZeroPercent.Value);
        ViewerUnderTest.PumpUntil(() => !zero.Checked, 2000);
        Assert.False(zero.Checked);
      });
    }

    [Fact]
    public void InInternalModeTheInternalMenuFollowsTheViewersOwnMenusWithItsItemsInOrder()
    {
      // The variable turns internal mode on for this viewer. The finally clears it so later tests
      // start outside internal mode.
      Environment.SetEnvironmentVariable(Zones.InternalModeVariable, "1");
      try
      {
        ViewerUnderTest.Run(viewer =>
        {
          var top = viewer.MainWindow.MainMenuStrip.Items;
          Assert.Equal(new[] {"&File", "&Edit", "&View", "&Help", "Intern&al"}, Texts(top).Take(5));
          Assert.Equal(new[] {"Find Node By Offset", "Open Node by Offset", "Dump Fold Content", "Dump Children Offsets", "Show NodeSS Counter", "Throw Exception", "Check Snapshot Structure",
                              "Check Signature Tree", "Toggle Backtraces Mode", "Flush Adjustments", "Settings Store View", "Create Thread Tab", "Show Signature by FUID", "Focus Monitor"},
                       Texts(Open(top, "Intern&al").DropDownItems));
          ((ToolStripMenuItem) Item(top, "Intern&al")).HideDropDown();
        });
      }
      finally { Environment.SetEnvironmentVariable(Zones.InternalModeVariable, null); }
    }

    [Fact]
    public void ExecuteActionRunsAnEnabledActionByIdOrTypeThroughItsHandlers()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var manager = viewer.Get<ActionManager>();
        Probe.Focus(viewer, "tree");
        Assert.True(manager.ExecuteAction<DoubleProbeAction>());
        Assert.True(manager.ExecuteAction("Probe"));
        // The first two entries come from the run by type, the last from the run by id.
        Assert.Equal(new[] {"handled", "double tree", "probe tree"}, Probe.Log);
        // Both lookups return the same action object.
        Assert.Same(manager.GetExecutableAction("Probe"), manager.GetUpdatableAction("Probe"));

        Probe.Focus(viewer, "veto");
        Assert.False(manager.ExecuteAction("DoubleProbe"));
        Probe.Focus(viewer, "");
        Assert.False(manager.ExecuteAction("Probe"));
        // The empty log here shows that the refused runs recorded nothing.
        Assert.Empty(Probe.Log);

        Assert.Null(manager.GetExecutableAction("NoSuchAction"));
        // For an unknown id the lookup returns null, but ExecuteAction throws.
        Assert.Throws<ArgumentException>(() => manager.ExecuteAction("NoSuchAction"));
      });
    }

    [Fact]
    public void ACommandThatThrowsIsReportedAndTheViewerGoesOnWithItsSnapshot()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        // The exception from the command ends up as a message box instead of ending the viewer.
        Assert.StartsWith("System.IO.DirectoryNotFoundException: No such folder\n", ViewerUnderTest.CloseMessageBoxWhile(() => viewer.Get<ActionManager>().ExecuteAction("FailingProbe")));
        // Pumps for 500 ms, so anything posted after the failure gets to run before the viewer's
        // state is checked.
        ViewerUnderTest.PumpUntil(() => false, 500);
        Assert.True(viewer.MainWindow.Visible);
        Assert.NotNull(OpenSnapshotTests.Current(viewer));
      }, OpenSnapshotTests.Data("sample.dtp"));
    }
  }
}
