/*
 * Runs the viewer's internal commands by action id against a small snapshot with a recursive call,
 * and checks their console output, message boxes and windows. RunOnSnapshot opens the snapshot, by
 * default inside internal mode. Tree reads the call tree from the active snapshot view, and Focus
 * selects a node by the text of each level. Run answers any prompt through a timer, captures what
 * the command writes to the console, and returns that output with the text of the last message
 * box. The last tests check that the internal menu group and an internal shortcut exist only in
 * internal mode.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.Starter.Actions;
using JetBrains.dotTrace.Viewer.Actions.Internal;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.Util.Logging;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The internal commands on tests/Viewer/Data/internal.dtp: Main thread (section 0) > Main 0/1 > Walk 0/2 >
  /// Walk 0/3 (recursive) > WriteLine 0/4; Walk 0/2 > WriteLine 0/5; Main > WriteLine 0/6; Worker (section 1) > Walk 1/1.</summary>
  public class InternalCommandTests
  {
    /// <summary>
    /// Internal mode is the default because most of these commands exist only there.
    /// </summary>
    private static void RunOnSnapshot(Action<ViewerUnderTest> test, string file = null, bool internalMode = true)
    {
      Action run = () => ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => viewer.Get<ISnapshotManager>().CurrentSnapshot.Value != null);
        test(viewer);
      }, file ?? OpenSnapshotTests.Data("internal.dtp"));
      // Runs the same body inside or outside internal mode, as the caller asks.
      if (internalMode) ViewerUnderTest.InInternalMode(run);
      else run();
    }

    private static TreeView Tree(ViewerUnderTest viewer)
    {
      var manager = viewer.Get<ActionManager>();
      // The snapshot view's control is the call tree, so the cast gives the TreeView the view
      // draws into.
      return (TreeView) Lifetimes.Using(lifetime => manager.DataContexts.CreateOnActiveControl(lifetime).GetData(PerformanceDataConstants.SnapshotView).Control);
    }

    /// <summary>Focuses the node reached from the root through the children whose text holds each part in turn.</summary>
    private static void Focus(ViewerUnderTest viewer, params string[] path)
    {
      var tree = Tree(viewer);
      var node = tree.Nodes[0];
      foreach (var part in path)
      {
        // Each level is expanded before its children are searched. A match is any child whose text
        // contains the part, so "Walk" picks the first Walk child.
        node.Expand();
        node = node.Nodes.Cast<TreeNode>().First(child => child.Text.Contains(part));
      }
      tree.SelectedNode = node;
      // Focusing the tree makes it the active control that the action's data context is built on.
      tree.Focus();
    }

    /// <summary>Runs the action, answering its prompt with the value; the console output and the last message box's text.</summary>
    private static string[] Run(ViewerUnderTest viewer, string actionId, string answer = null)
    {
      var timer = new Timer {Interval = 50};
      timer.Tick += (sender, e) =>
      {
        foreach (var prompt in Application.OpenForms.OfType<PromptWinForm>().ToList())
        {
          prompt.Controls.Find("Value", true)[0].Text = answer;
          // Setting DialogResult closes the modal prompt with OK, after its Value field has been
          // filled.
          prompt.DialogResult = DialogResult.OK;
        }
      };
      var output = new StringWriter();
      var console = Console.Out;
      // Console output is captured for the command, and the original writer is put back in the
      // finally.
      Console.SetOut(output);
      timer.Start();
      try
      {
        var message = ViewerUnderTest.CloseMessageBoxWhile(() => Assert.True(viewer.Get<ActionManager>().ExecuteAction(actionId)));
        // Carriage returns and trailing newlines are dropped, so the expected texts use plain
        // "\n".
        return new[] {output.ToString().Replace("\r", "").TrimEnd('\n'), message};
      }
      finally
      {
        timer.Dispose();
        Console.SetOut(console);
      }
    }

    [Fact]
    public void FindNodeByOffsetFocusesTheStoredCallAndSaysWhenTheOffsetNamesNone()
    {
      RunOnSnapshot(viewer =>
      {
        Run(viewer, "FindByNodeOffset", "0/3");
        // The recursive Walk takes 50 of the snapshot's 130 ms, which is 38.46%, and its parent is
        // the outer Walk.
        Assert.Equal("38.46% App.Tree.Walk(int) - 50 ms - 2 calls", Tree(viewer).SelectedNode.Text);
        Assert.Equal("App.Tree.Walk(int)", Tree(viewer).SelectedNode.Parent.Text.Split(' ')[1]);
        Assert.Equal("No such node with the goven offset", Run(viewer, "FindByNodeOffset", "0/99")[1]);
        Assert.Equal("No such node with the goven offset", Run(viewer, "FindByNodeOffset", "2/1")[1]);
        // Text that is not a number and text without a slash each give their own message.
        Assert.Equal("Parameters are not parseable", Run(viewer, "FindByNodeOffset", "0/x")[1]);
        Assert.StartsWith("Hey, guy", Run(viewer, "FindByNodeOffset", "3")[1]);
      });
    }

    [Fact]
    public void OpenNodeByOffsetOpensATabOnTheCallWhoseCountsTheNodeCounterShows()
    {
      RunOnSnapshot(viewer =>
      {
        Focus(viewer, "Main thread", "Main()", "Walk", "Walk");
        // The node counter on the recursive Walk, before another tab is opened.
        Assert.Equal("Content: 1\nCounter: 3 in Tab and Ss", Run(viewer, "ShowNodeSsCounter")[1]);
        Run(viewer, "OpenByNodeOffset", "0/2");
        Assert.Equal(new[] {"Home", "All threads", "App.Tree.Walk(int)"}, viewer.Get<ITabManager>().Tabs.Select(tab => tab.Text.Value.ToString()));
        // The new tab is rooted at the outer Walk, so that call is 100% of it, with 80 ms.
        Assert.Equal("100.00% App.Tree.Walk(int) - 80 ms - 1 call", Tree(viewer).SelectedNode.Text);
        Assert.Equal("Content: 1\nCounter: 1 in Tab, 3 in whole Ss", Run(viewer, "ShowNodeSsCounter")[1]);
        Assert.Equal("No such node with the goven offset", Run(viewer, "OpenByNodeOffset", "1/2")[1]);
        // The failed open adds no tab, so the count stays at three.
        Assert.Equal(3, viewer.Get<ITabManager>().Tabs.Count);
      });
    }

    [Fact]
    public void DumpChildrenOffsetsListsTheChildrenByOffsetWithTheLineStoredBeforeEach()
    {
      RunOnSnapshot(viewer =>
      {
        Focus(viewer, "Main thread", "Main()", "Walk");
        // The dump goes to the console, which is element 0 of Run's result.
        Assert.Equal("Node App.Tree.Walk(int) has 2 children\n    0/3/0/2:  App.Tree.Walk(int)\n    0/5/0/3:  System.Console.WriteLine(string)",
          Run(viewer, "DumpChildrenOffsets")[0]);
      });
    }

    [Fact]
    public void DebugPropertiesShowTheStorageNodeOfARecursiveCallWithItsOffsets()
    {
      RunOnSnapshot(viewer =>
      {
        Focus(viewer, "Main thread", "Main()", "Walk", "Walk");
        Run(viewer, "DebugInfo");
        // The debug window stays open after the command returns, so it is found among the open
        // forms and closed at the end.
        var form = Application.OpenForms.Cast<Form>().Single(f => f.Name == "DebugPropertiesForm");
        Assert.Equal(new[] {"R 0/3 ← 0/2 (↑ 0/2), time: 50"}, form.Controls.Find("_listOffsets", true).OfType<ListBox>().Single().Items.Cast<string>());
        // The function id 2 matches Walk's line in the structure check below.
        Assert.Equal("2", form.Controls.Find("_lblFIdValue", true)[0].Text);
        form.Close();
      });
    }

    [Fact]
    public void CheckSnapshotStructureCountsTheCallsOfEachFunctionAndNamesCallsOfUnknownFunctions()
    {
      // Main has 1 call, and Walk and WriteLine 3 each, which gives 7 calls in all.
      RunOnSnapshot(viewer => Assert.Equal("1 App.Program.Main(): 1 calls\n2 App.Tree.Walk(int): 3 calls\n3 System.Console.WriteLine(string): 3 calls\n" +
                                           "Checked 3 functions, 7 calls: no faults", Run(viewer, "DebugCheckSnapshotStructure")[0]));
      var faulty = Path.Combine(Path.GetTempPath(), "faulty.dtp");
      // A one-function snapshot written to the temp folder, whose call tree uses function 9, which
      // is not declared in it.
      File.WriteAllText(faulty, "DTPF 2\n[functions]\n1 App App.Main()\n[calltree Main]\n1 10 1\n  9 5 1\n");
      RunOnSnapshot(viewer => Assert.EndsWith("0/2: function 9 is not in the functions section\nChecked 1 functions, 2 calls: 1 faults",
                                              Run(viewer, "DebugCheckSnapshotStructure")[0]), faulty);
    }

    [Fact]
    public void CheckSignatureTreeNamesEachClassAndLoadsTheCallsOfItsMethods()
    {
      // Each class is named, then the calls loaded for its methods: 1, 3 and 3, the same counts as
      // in the structure check.
      RunOnSnapshot(viewer => Assert.Equal("App.Program\nLoaded 1 nodes\nApp.Tree\nLoaded 3 nodes\nSystem.Console\nLoaded 3 nodes",
                                           Run(viewer, "DebugCheckSigtree")[0]));
    }

    [Fact]
    public void ShowSignatureByFuidShowsTheFunctionsSignatureAndRefusesWhatIsNoNumber()
    {
      RunOnSnapshot(viewer =>
      {
        Assert.Equal("App.Tree.Walk(int)", Run(viewer, "ShowSignatureByFuid", "2")[1]);
        // An id that is not in the snapshot still gives a text, while -1 is refused as input.
        Assert.Equal("Function 42", Run(viewer, "ShowSignatureByFuid", "42")[1]);
        Assert.Equal("Can not parse Fuid from input string", Run(viewer, "ShowSignatureByFuid", "-1")[1]);
      });
    }

    [Fact]
    public void ThePlatformsInternalWindowsShowTheSettingsAndTheFocusedControlAndTheEmptyRunningObjectTable()
    {
      // A first start, with the snapshot and two seeded settings entries that the settings window
      // must list.
      ViewerUnderTest.InInternalMode(() => ViewerUnderTest.RunFirstStart(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => viewer.Get<ISnapshotManager>().CurrentSnapshot.Value != null);
        Run(viewer, "SettingsStoreView");
        var settings = Application.OpenForms.Cast<Form>().Single(f => f.Name == "SettingsStoreView");
        Assert.Contains(settings.Controls.Find("Settings", true).OfType<ListBox>().Single().Items.Cast<string>(), item => item == "InternalCommandTests.Entry=stored");
        settings.Close();
        Run(viewer, "FocusMonitor");
        var monitor = Application.OpenForms.Cast<Form>().Single(f => f.Name == "FocusMonitor");
        viewer.MainWindow.Activate();
        Tree(viewer).Focus();
        // The focus monitor updates asynchronously, so the test waits up to 3000 ms for it to show
        // the tree.
        ViewerUnderTest.PumpUntil(() => monitor.Controls.Find("Focused", true)[0].Text.StartsWith("CallTree (TreeView)"), 3000);
        Assert.StartsWith("CallTree (TreeView) < ", monitor.Controls.Find("Focused", true)[0].Text);
        monitor.Close();
        // Only the log text written after this point is checked, and it must hold one INFO line
        // with an empty message.
        var logged = File.ReadAllText(Logger.LogFile).Length;
        Assert.Equal("", Run(viewer, "ShowRot")[1]);
        Assert.Matches(@"(?m)^\d\d:\d\d:\d\d\.\d{3} INFO \r?$", File.ReadAllText(Logger.LogFile).Substring(logged));
      }, new[] {OpenSnapshotTests.Data("internal.dtp")}, "InternalCommandTests.Entry=stored", "ActivityTrackingSettings.State=Denied"));
    }

    [Fact]
    public void AnExceptionThrownWhileASnapshotIsOpenCarriesItsPropertiesEnvironmentAndViewIsShownWithThemAndNotStored()
    {
      var file = OpenSnapshotTests.Data("internal.dtp");
      var stored = Path.Combine(Path.GetTempPath(), "dotTrace", "Exceptions");
      // Counts the files in the exceptions folder under the temp path, treating a missing folder
      // as zero files.
      Func<int> storedCount = () => Directory.Exists(stored) ? Directory.GetFiles(stored).Length : 0;
      Exception reported = null;
      Action<Exception> onLogged = exception => reported = exception;
      RunOnSnapshot(viewer =>
      {
        var before = storedCount();
        // The handler is attached only while the command runs, so exceptions logged elsewhere do
        // not land in reported.
        Logger.ExceptionLogged += onLogged;
        string shown;
        try { shown = Run(viewer, "ThrowExceptionDotTrace")[1]; }
        finally { Logger.ExceptionLogged -= onLogged; }
        Assert.Equal("Path: " + file + "\nSize: " + new FileInfo(file).Length + "\nIs sampling: no\nMeasure Unit: ms\nSections #: 4\n", reported.Data["Snapshot properties"]);
        Assert.Equal("Command line: \nOS: \nProfiler: 0.0\n.NET runtime: \n", reported.Data["Environment"]);
        Assert.Equal("Tab: All threads/CallTree\n", reported.Data["View properties"]);
        Assert.StartsWith("System.InvalidOperationException: Exception thrown on request (Throw Exception)\n", shown);
        // The shown report has no stack frames, but it has each data section under its own "---"
        // heading.
        Assert.DoesNotContain(" at ", shown);
        foreach (var heading in new[] {"Snapshot properties", "Environment", "View properties"})
          Assert.Contains("\n--- " + heading + "\n" + reported.Data[heading], shown);
        // The file count is unchanged, so the exception was not written to disk.
        Assert.Equal(before, storedCount());
      }, file);
    }

    [Fact]
    public void AGroupInTheInternalZoneAndAnInternalActionsShortcutWorkOnlyInInternalMode()
    {
      Func<ViewerUnderTest, bool> shown = viewer => viewer.MainWindow.MainMenuStrip.Items.Cast<ToolStripItem>().Any(item => item.Text == "Internal probe");
      // Ctrl+Shift+K: Show NodeSS Counter on a recursive call; the message it shows, if any.
      Func<ViewerUnderTest, string> counter = viewer =>
      {
        Focus(viewer, "Main thread", "Main()", "Walk", "Walk");
        return ViewerUnderTest.CloseMessageBoxWhile(() => XInput.Press(viewer.MainWindow, "Control_L", "Shift_L", "k"));
      };
      RunOnSnapshot(viewer =>
      {
        Assert.False(shown(viewer));
        Assert.Null(counter(viewer));
        // Outside internal mode the action cannot even be looked up.
        Assert.Null(viewer.Get<ActionManager>().GetExecutableAction("ShowNodeSsCounter"));
      }, internalMode: false);
      RunOnSnapshot(viewer =>
      {
        Assert.True(shown(viewer));
        Assert.Equal("Content: 1\nCounter: 3 in Tab and Ss", counter(viewer));
      });
    }
  }

  /// <summary>
  /// A submenu group inserted last under the main menu group and marked with the internal
  /// visibility zone. The last test expects its "Internal probe" item only when internal mode is
  /// on.
  /// </summary>
  [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "Internal probe"), ZoneMarker(typeof(IInternalVisibilityZone))]
  public class InternalProbeGroup : IAction, IInsertLast<DotTraceMainMenuGroup>
  {
    public InternalProbeGroup(ShowSignatureByFuidActionHandler showSignatureByFuid) { }
  }
}
