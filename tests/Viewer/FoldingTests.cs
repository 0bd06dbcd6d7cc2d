/*
 * Covers plain-list grouping, collapsing callees, subtree folding and recursion folding on a small
 * recursive snapshot. Every test goes through RunOnSnapshot, which waits until the snapshot has
 * loaded. The helpers then read the active ISnapshotView from the data context of the focused
 * control, focus a node by name path, and run or update action handlers by id. Results are checked
 * both in the TreeView text and in the view's model nodes. Update asks a freshly built handler for
 * its checked state and text, whereas Enabled asks the action registered with the action manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Actions;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.Actions.Folding;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView;
using Xunit;
using CheckedActionPresentation = JetBrains.Application.UI.Actions.CheckedActionPresentation;

namespace Tests.Viewer
{
  /// <summary>The plain list and folding on tests/Viewer/Data/recursion.dtp: Main thread > Main (100 ms, own 10) > Fib 0/2
  /// (80, own 20) > Fib 0/3 (50, own 20) > Fib 0/4 (20) > WriteLine (5); Fib 0/3 > WriteLine (10); Fib 0/2 > Log (10, 2 calls)
  /// > WriteLine (8, 2 calls); Main > WriteLine (10).</summary>
  public class FoldingTests
  {
    private static void RunOnSnapshot(Action<ViewerUnderTest> test)
    {
      ViewerUnderTest.Run(viewer =>
      {
        // Waits until the snapshot is loaded before the test body starts.
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        test(viewer);
      }, OpenSnapshotTests.Data("recursion.dtp"));
    }

    private static ISnapshotView View(ViewerUnderTest viewer)
    {
      // Lifetimes.Using ends the data context's lifetime after the lambda. The view comes from
      // whichever control has focus, so after ShowPage it is the plain view.
      return Lifetimes.Using(lifetime => viewer.Get<ActionManager>().DataContexts.CreateOnActiveControl(lifetime).GetData(PerformanceDataConstants.SnapshotView));
    }

    /// <summary>Shows the page of the tab's view, as a click on it does.</summary>
    private static void ShowPage(ViewerUnderTest viewer, string page)
    {
      // The tab control is found by its name Views; Single throws unless exactly one tab has the
      // given text.
      var pages = viewer.MainWindow.Controls.Find("Views", true).OfType<TabControl>().First();
      pages.SelectedTab = pages.TabPages.Cast<TabPage>().Single(p => p.Text == page);
    }

    private static string[] Lines(TreeNodeCollection items)
    {
      return items.Cast<TreeNode>().Select(item => item.Text).ToArray();
    }

    /// <summary>
    /// The action id is derived from the handler type by ActionManager.IdOf; the result is whether
    /// the action ran.
    /// </summary>
    private static bool Run<T>(ViewerUnderTest viewer) { return viewer.Get<ActionManager>().ExecuteAction(ActionManager.IdOf(typeof(T))); }

    private static bool Enabled(ViewerUnderTest viewer, string id)
    {
      var manager = viewer.Get<ActionManager>();
      // The registered action's Update on the focused control's context tells whether the command
      // is enabled there.
      return Lifetimes.Using(lifetime => manager.GetUpdatableAction(id).Update(manager.DataContexts.CreateOnActiveControl(lifetime)));
    }

    /// <summary>The handler's Update on the focused control's data context, with the presentation it sets.</summary>
    private static bool Update<T>(ViewerUnderTest viewer, CheckedActionPresentation presentation) where T : IActionHandler, new()
    {
      var manager = viewer.Get<ActionManager>();
      // A new handler instance is built each time, so nothing is shared with the registered
      // action; its Update fills the given presentation's Checked and Text.
      return Lifetimes.Using(lifetime => new T().Update(manager.DataContexts.CreateOnActiveControl(lifetime), presentation, () => false));
    }

    /// <summary>Focuses the node of the call tree at the path of function names under its root.</summary>
    private static AbstractTreeNode Focus(ISnapshotView view, params string[] path)
    {
      // Climbs from the focused node to the root of the call tree before descending.
      var node = view.FocusedNode;
      while (node.Parent != null) node = node.Parent;
      // Each name is matched as a prefix, so "App.Math.Fib" matches "App.Math.Fib(int)", and
      // repeating it goes one recursion level deeper. First throws if no child matches.
      foreach (var name in path) node = node.Children.First(child => child.Data.Data.Name.StartsWith(name));
      view.FocusedNode = node;
      // Returns the value read back from the view's FocusedNode rather than the local node.
      return view.FocusedNode;
    }

    [Fact]
    public void PlainListGroupsByEachKeyAndUngroups()
    {
      RunOnSnapshot(viewer =>
      {
        ShowPage(viewer, "Plain List");
        var view = (PlainView) View(viewer);
        var tree = (TreeView) view.Control;
        // Worked example for Fib: own 55 = 20 (0/2) + 20 (0/3) + 15 (0/4's 20 less its 5 ms
        // WriteLine); total 80 is the outermost call. WriteLine: 5+10+8+10 = 33 ms over 1+1+2+1 =
        // 5 calls. Log: own 2 = 10 - 8.
        Assert.Equal(new[]
        {
          "App.Math.Fib(int) - own 55 ms - 80 ms - 3 calls", "System.Console.WriteLine(string) - own 33 ms - 33 ms - 5 calls",
          "App.Program.Main() - own 10 ms - 100 ms - 1 call", "App.Util.Log(string) - own 2 ms - 10 ms - 2 calls"
        }, Lines(tree.Nodes));
        var check = new CheckedActionPresentation();
        // With no grouping chosen, Ungroup reports itself checked.
        Assert.True(Update<UngroupListActionHandler>(viewer, check));
        Assert.True(check.Checked);

        Assert.True(Run<GroupListByClassActionHandler>(viewer));
        // Class rows sum only own times, so a class's total equals its own time.
        Assert.Equal(new[] {"App.Math - own 55 ms - 55 ms - 3 calls", "System.Console - own 33 ms - 33 ms - 5 calls", "App.Program - own 10 ms - 10 ms - 1 call", "App.Util - own 2 ms - 2 ms - 2 calls"}, Lines(tree.Nodes));
        Assert.True(Update<GroupListByClassActionHandler>(viewer, check));
        Assert.True(check.Checked);
        Assert.True(Update<UngroupListActionHandler>(viewer, check));
        Assert.False(check.Checked);

        Assert.True(Run<GroupListByNamespaceActionHandler>(viewer));
        // The App namespace sums Fib, Main and Log: own 55+10+2 = 67 ms, calls 3+1+2 = 6.
        Assert.Equal(new[] {"App - own 67 ms - 67 ms - 6 calls", "System - own 33 ms - 33 ms - 5 calls"}, Lines(tree.Nodes));
        tree.Nodes[0].Expand();
        Assert.Equal(new[] {"App.Math.Fib(int) - own 55 ms - 80 ms - 3 calls", "App.Program.Main() - own 10 ms - 100 ms - 1 call", "App.Util.Log(string) - own 2 ms - 10 ms - 2 calls"}, Lines(tree.Nodes[0].Nodes));

        Assert.True(Run<GroupListByAssemblyActionHandler>(viewer));
        Assert.Equal(new[] {"App - own 67 ms - 67 ms - 6 calls", "mscorlib - own 33 ms - 33 ms - 5 calls"}, Lines(tree.Nodes));
        // Grouping by assembly is also reflected in the view's IsGrouppedByAssembly flag, which
        // Ungroup clears again.
        Assert.True(view.IsGrouppedByAssembly);

        Assert.True(Run<UngroupListActionHandler>(viewer));
        Assert.Equal(4, tree.Nodes.Count);
        Assert.False(view.IsGrouppedByAssembly);
      });
    }

    [Fact]
    public void CollapseCalleesCountsThemAsTheFunctionsOwnTimeAndUncollapseBringsThemBack()
    {
      RunOnSnapshot(viewer =>
      {
        ShowPage(viewer, "Plain List");
        var view = (PlainView) View(viewer);
        var tree = (TreeView) view.Control;
        // Selecting and expanding the Fib row makes its callees the view's entries' children.
        tree.SelectedNode = tree.Nodes[0];
        tree.Nodes[0].Expand();
        // Fib's direct callees are Fib 0/3 (50 ms) and Log (10 ms, 2 calls), merged across the
        // recursion levels.
        Assert.Equal(new[] {"App.Math.Fib(int) - 50 ms - 1 call", "App.Util.Log(string) - 10 ms - 2 calls"}, Lines(tree.Nodes[0].Nodes));
        // A function's callees, right under it, have no callees of their own to collapse here.
        view.FocusedNode = view.Entries[0].Children[1];
        Assert.False(Enabled(viewer, "FoldCalleesInPlainView"));

        view.FocusedNode = view.Entries[0];
        var presentation = new CheckedActionPresentation();
        Assert.True(Update<FoldCalleesInPlainViewActionHandler>(viewer, presentation));
        Assert.Equal("Collapse Callees", presentation.Text);
        Assert.True(Run<FoldCalleesInPlainViewActionHandler>(viewer));
        // After collapsing, Fib's whole subtree counts as its own time: own 80 = total 80. Log and
        // the WriteLine calls under Fib vanish from the list, and only Main's direct WriteLine (10
        // ms, 1 call) remains.
        Assert.Equal(new[] {"App.Math.Fib(int) - own 80 ms - 80 ms - 1 call", "App.Program.Main() - own 10 ms - 100 ms - 1 call", "System.Console.WriteLine(string) - own 10 ms - 10 ms - 1 call"}, Lines(tree.Nodes));
        Assert.True(view.Entries[0].IsLeaf);
        // The selection stays on the collapsed function.
        Assert.Equal("App.Math.Fib(int) - own 80 ms - 80 ms - 1 call", tree.SelectedNode.Text);
        Assert.True(Update<FoldCalleesInPlainViewActionHandler>(viewer, presentation));
        // The same command toggles, and its text changes to say so.
        Assert.Equal("Uncollapse Callees", presentation.Text);

        Assert.True(Run<FoldCalleesInPlainViewActionHandler>(viewer));
        Assert.Equal(4, tree.Nodes.Count);
        // Uncollapsing restores all four functions, with Fib's own 55 again and the selection kept
        // on Fib.
        Assert.Equal("App.Math.Fib(int) - own 55 ms - 80 ms - 3 calls", tree.SelectedNode.Text);
      });
    }

    [Fact]
    public void FoldingASubtreeShowsItsCalleesAsOneNodeAndTheDumpListsIt()
    {
      // Internal mode is entered here because the test also runs DebugDumpFoldContent.
      ViewerUnderTest.InInternalMode(() => RunOnSnapshot(viewer =>
      {
        var view = View(viewer);
        // Focuses Fib 0/2, the outermost Fib call.
        var fib = Focus(view, "Main thread", "App.Program.Main()", "App.Math.Fib");
        var presentation = new CheckedActionPresentation();
        Assert.True(Update<FoldSelectionActionHandler>(viewer, presentation));
        Assert.Equal("Toggle Folding on a Subtree", presentation.Text);
        Assert.True(Run<FoldSelectionActionHandler>(viewer));
        var folded = view.FocusedNode;
        Assert.Same(fib.Data, folded.Data);
        // The folded node's only child sums Fib 0/2's callees: total 50 (Fib 0/3) + 10 (Log) = 60.
        // Its calls are 1 (Fib 0/3) + 1 (Fib 0/4) + 1 + 1 (WriteLine) + 2 (Log) + 2 (Log's
        // WriteLine) = 8.
        Assert.Equal(new[] {"[Folded calls] - 60 - 8"}, folded.Children.Select(c => c.Data.Data.Name + " - " + c.Data.Data.TotalTime + " - " + c.Data.Data.Calls));
        // Folding keeps the function's own total of 80 ms.
        Assert.Equal(80, folded.Data.Data.TotalTime);

        var output = new StringWriter();
        // Console output is redirected only for the dump and restored in finally, so a failing
        // action still gives the console back.
        var console = Console.Out;
        Console.SetOut(output);
        try { Assert.True(viewer.Get<ActionManager>().ExecuteAction("DebugDumpFoldContent")); }
        finally { Console.SetOut(console); }
        // Carriage returns are removed so the comparison holds for either line ending.
        Assert.Equal("-- Dump of the fold content --\n0/2 -> App.Math.Fib(int) (Folding)", output.ToString().Replace("\r", "").Trim());

        // Running the command again unfolds, bringing back the original callees.
        Assert.True(Run<FoldSelectionActionHandler>(viewer));
        Assert.Equal(new[] {"App.Math.Fib(int)", "App.Util.Log(string)"}, view.FocusedNode.Children.Select(c => c.Data.Data.Name));
      }));
    }

    [Fact]
    public void FoldingRecursionMergesTheRecursiveCallsCalleesIntoTheOuterCall()
    {
      RunOnSnapshot(viewer =>
      {
        var view = View(viewer);
        Focus(view, "Main thread", "App.Program.Main()", "App.Math.Fib", "App.Math.Fib");
        // Recursion folding is enabled on Fib 0/3, which has a recursive call below it, and
        // disabled on Fib 0/4, the innermost call.
        Assert.True(Enabled(viewer, "FoldRecursion"));
        Focus(view, "Main thread", "App.Program.Main()", "App.Math.Fib", "App.Math.Fib", "App.Math.Fib");
        Assert.False(Enabled(viewer, "FoldRecursion"));

        var fib = Focus(view, "Main thread", "App.Program.Main()", "App.Math.Fib");
        Assert.True(Run<FoldRecursionActionHandler>(viewer));
        var folded = view.FocusedNode;
        // The recursive calls' callees merge into the outer call: WriteLine 10 (under 0/3) + 5
        // (under 0/4) = 15 ms over 2 calls, and Log keeps its 10 ms over 2 calls.
        Assert.Equal(new[] {"System.Console.WriteLine(string) 15 2", "App.Util.Log(string) 10 2"}, folded.Children.Select(c => c.Data.Data.Name + " " + c.Data.Data.TotalTime + " " + c.Data.Data.Calls));
        // Log's own callee, WriteLine at 8 ms, stays under Log rather than merging with the other
        // WriteLine calls.
        Assert.Equal(new[] {"System.Console.WriteLine(string) 8"}, folded.Children[1].Children.Select(c => c.Data.Data.Name + " " + c.Data.Data.TotalTime));
        Assert.Equal(80, folded.Data.Data.TotalTime);
        Assert.True(((TreeView) view.Control).SelectedNode.Text.Contains("App.Math.Fib(int) - 80 ms"));

        // A second run undoes the recursion folding, and the focus is back on the same Fib data.
        Assert.True(Run<FoldRecursionActionHandler>(viewer));
        Assert.Equal(new[] {"App.Math.Fib(int)", "App.Util.Log(string)"}, view.FocusedNode.Children.Select(c => c.Data.Data.Name));
        Assert.Same(fib.Data, view.FocusedNode.Data);
      });
    }

    [Fact]
    public void CommandsAreDisabledOutsideTheirView()
    {
      ViewerUnderTest.InInternalMode(() => RunOnSnapshot(viewer =>
      {
        Focus(View(viewer), "Main thread", "App.Program.Main()", "App.Math.Fib");
        // On the call tree page, none of the plain-list commands is enabled.
        foreach (var id in new[] {"GroupListMenu", "GroupListByClass", "UngroupList", "FoldCalleesInPlainView"})
          Assert.False(Enabled(viewer, id), id);
        // Go to recursive instance is created with the id it runs for, and its Update is false as written.
        Assert.False(Enabled(viewer, "GotoNextRecursiveInstance"));
        Assert.False(Enabled(viewer, "GotoPrevRecursiveInstance"));

        ShowPage(viewer, "Plain List");
        var view = (PlainView) View(viewer);
        // Focusing a plain-list entry enables grouping, while the call-tree folding and dump
        // commands are disabled there.
        view.FocusedNode = view.Entries[0];
        Assert.True(Enabled(viewer, "GroupListMenu"));
        foreach (var id in new[] {"FoldSelection", "FoldRecursion", "DebugDumpFoldContent"})
          Assert.False(Enabled(viewer, id), id);
      }));
    }
  }
}
