/*
 * Drives the viewer's Edit and View commands against one snapshot and checks what each command
 * changes: the focused node, the clipboard, the dialogs shown, bookmarks, adjusted times, the
 * system-module settings and the call filter. Each test goes through RunOnSnapshot, which opens
 * the snapshot and hands over the call-tree control. Focus moves the focus through the snapshot
 * view read from the active control's data context, so the tree's selected node follows it. Run
 * and Enabled reach the action manager by the id of a handler type. Dialogs that a command opens
 * are caught by Answer's timer, which records their titles and feeds them answers built by Enter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.Actions;
using JetBrains.dotTrace.SnapShotViews.Performance.Actions.ClipboardActions;
using JetBrains.dotTrace.SnapShotViews.Performance.Actions.Search;
using JetBrains.dotTrace.SnapShotViews.Performance.AdjustTime;
using JetBrains.dotTrace.SnapShotViews.Performance.Bookmarks;
using JetBrains.dotTrace.SystemModulesOptionsManager;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.dotTrace.Viewer.Actions.Internal;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The Edit and View commands on the focused node, on tests/Viewer/Data/navigate.dtp (see <see cref="NavigateTests"/>):
  /// Main thread > Main (100 ms, own 5) > Task.Run (95) > ExecutionContext.Run (95) > Parse (50, 2 calls), Save (45, own 5) >
  /// File.WriteAllText (40); Main > Idle (0); Worker > Parse (10). All threads: 110 ms.</summary>
  public class InspectEditTests
  {
    /// <summary>
    /// Names from a thread down to the call; Focus matches them under the root, so the first entry
    /// is a thread. With five entries the Parse node sits at tree level 5, since the root is at
    /// level 0, and the Find test checks this through Length.
    /// </summary>
    private static readonly string[] ParseInMain = {"Main thread", "App.Program.Main()", "System.Threading.Tasks.Task.Run()", "System.Threading.ExecutionContext.Run()", "App.Worker.Parse()"};
    /// <summary>
    /// The first four names of ParseInMain, so Save is reached as Parse's sibling under
    /// ExecutionContext.Run.
    /// </summary>
    private static readonly string[] SaveInMain = ParseInMain.Take(4).Concat(new[] {"App.Worker.Save()"}).ToArray();
    /// <summary>
    /// The 10 ms Parse call made directly by the Worker thread.
    /// </summary>
    private static readonly string[] ParseInWorker = {"Worker", "App.Worker.Parse()"};

    private static void RunOnSnapshot(Action<ViewerUnderTest, TreeView> test)
    {
      var path = OpenSnapshotTests.Data("navigate.dtp");
      var settings = JetBrains.Application.Settings.Store.Implementation.SettingsStore.File;
      // Drops every SystemModulesSettings line from the stored settings before the viewer starts,
      // so modules that the MarkAssemblyAsSystem test wrote do not carry over into this run.
      if (System.IO.File.Exists(settings)) System.IO.File.WriteAllLines(settings, System.IO.File.ReadAllLines(settings).Where(line => !line.StartsWith("SystemModulesSettings.")));
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        // Single throws unless exactly one TreeView named CallTree exists in the main window.
        test(viewer, viewer.MainWindow.Controls.Find("CallTree", true).OfType<TreeView>().Single());
      }, path);
    }

    private static T Data<T>(ViewerUnderTest viewer, DataConstant<T> constant)
    {
      // The data context lives only for this call and is built on whatever control is active now,
      // so the result follows the current focus.
      return Lifetimes.Using(lifetime => viewer.Get<DataContexts>().CreateOnActiveControl(lifetime).GetData(constant));
    }

    /// <summary>Focuses the node of the active view at the path of names under the view's root.</summary>
    private static void Focus(ViewerUnderTest viewer, params string[] path)
    {
      var view = Data(viewer, PerformanceDataConstants.SnapshotView);
      // The view exposes only the focused node, so the loop climbs from it to the root before
      // walking down the path.
      var node = view.FocusedNode;
      while (node.Parent != null) node = node.Parent;
      // First throws when no child has the name. With an empty path the root itself gets the
      // focus, as in Focus(viewer).
      foreach (var name in path) node = node.Children.First(child => child.Data.Data.Name == name);
      view.FocusedNode = node;
    }

    private static string Focused(TreeView tree) { return tree.SelectedNode.Text; }

    /// <summary>
    /// Its boolean result is what the tests assert. The action is found by the id of the handler
    /// type.
    /// </summary>
    private static bool Run<T>(ViewerUnderTest viewer) { return viewer.Get<ActionManager>().ExecuteAction(ActionManager.IdOf(typeof(T))); }

    private static bool Enabled<T>(ViewerUnderTest viewer)
    {
      var manager = viewer.Get<ActionManager>();
      // Update reports whether the action would be enabled in a fresh context on the active
      // control, without running the action.
      return Lifetimes.Using(lifetime => manager.GetUpdatableAction(ActionManager.IdOf(typeof(T))).Update(manager.DataContexts.CreateOnActiveControl(lifetime)));
    }

    /// <summary>Runs the action, answering each dialog it shows with the next answer; the titles (message texts of message
    /// boxes) of the dialogs, in order.</summary>
    private static List<string> Answer(Action run, params Action<Form>[] answers)
    {
      var shown = new List<string>();
      var next = new Queue<Action<Form>>(answers);
      var seen = new HashSet<Form>();
      // A Windows Forms timer ticks on the UI thread, so it still fires while run() is blocked
      // inside a modal dialog's message loop.
      var timer = new Timer {Interval = 100};
      timer.Tick += (sender, e) =>
      {
        // The seen.Add check lets each form be handled once, even if it is still open on a later
        // tick. ToList copies the matches before any form closes.
        foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && seen.Add(f)).ToList())
        {
          var box = form.GetType().Name == "MessageBoxForm";
          // For a message box the message text is read from its private field, because the form's
          // Text is only the caption.
          shown.Add(box ? (string) form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form) : form.Text);
          // Message boxes are always closed and never use up an answer. Any other dialog takes the
          // next answer, or is closed once the answers run out.
          var answer = box || next.Count == 0 ? f => f.Close() : next.Dequeue();
          // Posting the answer lets it run after this tick, not inside the loop over the open
          // forms.
          form.BeginInvoke(new Action(() => answer(form)));
        }
      };
      timer.Start();
      ViewerUnderTest.Answering = true;
      try { run(); }
      finally { timer.Dispose(); ViewerUnderTest.Answering = false; }
      return shown;
    }

    /// <summary>Enters the value in the dialog's text box (or number box) and confirms it.</summary>
    private static Action<Form> Enter(string value)
    {
      return form =>
      {
        // Only the form's top-level controls are searched, and the first text box or number box
        // wins.
        var box = form.Controls.Cast<Control>().First(c => c is TextBox || c is NumericUpDown);
        // The invariant culture makes "50" or a decimal value parse the same on any locale.
        if (box is NumericUpDown) ((NumericUpDown) box).Value = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        else box.Text = value;
        ((Button) form.AcceptButton).PerformClick();
      };
    }

    /// <summary>
    /// Parse in Main takes 50 of the 110 ms of all threads, which is 45.45%. It calls nothing, so
    /// its own time is also 50 ms.
    /// </summary>
    [Fact]
    public void QuickInfoShowsTheFactsOfTheFocusedCall()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        Focus(viewer, ParseInMain);
        string[] facts = null;
        Assert.Equal(new[] {"Properties of App.Worker.Parse()"}, Answer(() => Assert.True(Run<QuickInfoActionHandler>(viewer)), form =>
        {
          // Each fact is the item text and its second column, joined as "name: value".
          facts = form.Controls.Find("Facts", false).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();
          form.Close();
        }));
        Assert.Equal(new[] {"Function: App.Worker.Parse()", "Assembly: App.dll", "Time: 50 ms (45.45%)", "Own time: 50 ms", "Calls: 2"}, facts);
      });
    }

    /// <summary>
    /// Save takes 45 of 110 ms, which is 40.91%, and its child takes 40 of 110 ms, which is 36.36%.
    /// The child line is indented two spaces, and every line ends in CRLF.
    /// </summary>
    [Fact]
    public void CopySubtreePutsTheFocusedSubtreeOnTheClipboardAsTextAndRtf()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        Focus(viewer, SaveInMain);
        Assert.True(Run<CopySubtreeToClipboardActionHandler>(viewer));
        Assert.Equal("40.91% App.Worker.Save() - 45 ms - 1 call\r\n  36.36% System.IO.File.WriteAllText() - 40 ms - 1 call\r\n", Clipboard.GetText());
        // The same subtree is also put on the clipboard as RTF.
        var rtf = (string) Clipboard.GetDataObject().GetData(DataFormats.Rtf);
        Assert.StartsWith(@"{\rtf", rtf);
        Assert.Contains("System.IO.File.WriteAllText()", rtf);
      });
    }

    [Fact]
    public void CopySignaturePutsTheFocusedFunctionsSignatureOnTheClipboardAndNeedsAFunction()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        Focus(viewer, "Worker");
        // A thread node has no function, so the command is disabled there.
        Assert.False(Enabled<CopySignatureToClipboardActionHandler>(viewer));
        Focus(viewer, SaveInMain.Concat(new[] {"System.IO.File.WriteAllText()"}).ToArray());
        Assert.True(Run<CopySignatureToClipboardActionHandler>(viewer));
        Assert.Equal("System.IO.File.WriteAllText()", Clipboard.GetText());
      });
    }

    /// <summary>
    /// The search starts from Worker's Parse, but the focus lands on Parse under Main thread, the
    /// first match in tree order. "worker.PARSE" shows that the match ignores case.
    /// </summary>
    [Fact]
    public void FindFocusesTheFirstCallWhoseSignatureHoldsTheNameOrSaysThereIsNone()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        Focus(viewer, ParseInWorker);
        Assert.Equal(new[] {"Find Function"}, Answer(() => Run<FindFunctionByNameActionHandler>(viewer), Enter("worker.PARSE")));
        Assert.Equal(ParseInMain.Length, tree.SelectedNode.Level);
        Assert.StartsWith("45.45% App.Worker.Parse()", Focused(tree));
        // A failed search shows the Find prompt and then a message box, and the focus stays where
        // it was.
        Assert.Equal(new[] {"Find Function", "No function whose signature contains 'Render' is called in this view."},
          Answer(() => Run<FindFunctionByNameActionHandler>(viewer), Enter("Render")));
        Assert.StartsWith("45.45% App.Worker.Parse()", Focused(tree));
      });
    }

    [Fact]
    public void BookmarksAreVisitedInTreeOrderAndToggleOff()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        Focus(viewer, ParseInWorker);
        Assert.True(Run<ToggleBookmarkAction>(viewer));
        Focus(viewer, SaveInMain);
        Assert.True(Run<ToggleBookmarkAction>(viewer));
        // From the root there is no earlier bookmark, so Prev is disabled.
        Focus(viewer);
        Assert.False(Enabled<PrevBookmarkAction>(viewer));
        Assert.True(Run<NextBookmarkAction>(viewer));
        // Main thread comes before Worker in tree order, so the Save bookmark is visited first.
        Assert.StartsWith("40.91% App.Worker.Save()", Focused(tree));
        Assert.True(Run<NextBookmarkAction>(viewer));
        // Node texts begin with a percentage, so word 1 of the parent's text is the thread name.
        Assert.Equal("Worker", tree.SelectedNode.Parent.Text.Split(' ')[1]);
        Assert.False(Enabled<NextBookmarkAction>(viewer));
        Assert.True(Run<PrevBookmarkAction>(viewer));
        // Prev went back to Save, so this toggle removes Save's bookmark. After it, nothing lies
        // before Worker's Parse.
        Assert.True(Run<ToggleBookmarkAction>(viewer));
        Focus(viewer, ParseInWorker);
        Assert.False(Enabled<PrevBookmarkAction>(viewer));
      });
    }

    [Fact]
    public void AdjustTimeOfOneCallThenOfAllCallsRecomputesTheTimesUpToTheRootAndRestoreUndoesIt()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        var snapshot = OpenSnapshotTests.Current(viewer);
        Focus(viewer, ParseInMain);
        // The entered value is a percentage: Parse goes from 50 to 25 ms, so the root goes from
        // 110 to 85 ms and Main thread from 100 to 75 ms.
        Assert.Equal(new[] {"Adjust Time"}, Answer(() => Run<AdjustTimeOneInstanceAction>(viewer), Enter("50")));
        Assert.Equal(85, snapshot.Root.TotalTime);
        Assert.Equal(new[] {75.0, 10.0}, snapshot.Root.Children.Select(thread => thread.TotalTime));
        // 25 of 85 ms is 29.41%, and ExecutionContext.Run drops from 95 to 70 ms, which is 82.35%.
        Assert.Equal("29.41% App.Worker.Parse() - 25 ms - 2 calls", Focused(tree));
        Assert.Equal("82.35% System.Threading.ExecutionContext.Run() - 70 ms - 1 call", tree.SelectedNode.Parent.Text);

        // 10% for all instances is applied to the original times: Parse in Main becomes 5 ms and
        // Main thread 55 ms, Worker's Parse becomes 1 ms, and 5 of 56 ms is 8.93%.
        Assert.Equal(new[] {"Adjust Time"}, Answer(() => Run<AdjustTimeAllInstancesAction>(viewer), Enter("10")));
        Assert.Equal(new[] {55.0, 1.0}, snapshot.Root.Children.Select(thread => thread.TotalTime));
        Assert.Equal("8.93% App.Worker.Parse() - 5 ms - 2 calls", Focused(tree));

        // Closing the dialog without confirming leaves the times as they were.
        Answer(() => Run<AdjustTimeAllInstancesAction>(viewer), form => form.Close());
        Assert.Equal(56, snapshot.Root.TotalTime);

        // Restore brings back the original 110 ms, and afterwards nothing is left to restore.
        Assert.True(Run<RestoreTimeAction>(viewer));
        Assert.Equal(110, snapshot.Root.TotalTime);
        Assert.Equal("45.45% App.Worker.Parse() - 50 ms - 2 calls", Focused(tree));
        Assert.False(Enabled<RestoreTimeAction>(viewer));
      });
    }

    [Fact]
    public void AdjustmentsAreRemovedUnderANodeOrAllAtOnce()
    {
      // Flush Adjustments is an internal command, so this test runs in internal mode.
      ViewerUnderTest.InInternalMode(() => RunOnSnapshot((viewer, tree) =>
      {
        var snapshot = OpenSnapshotTests.Current(viewer);
        Focus(viewer, ParseInWorker);
        // 200% of Worker's 10 ms Parse gives 20 ms.
        Answer(() => Run<AdjustTimeOneInstanceAction>(viewer), Enter("200"));
        Focus(viewer, SaveInMain);
        Answer(() => Run<AdjustTimeOneInstanceAction>(viewer), Enter("0"));
        Assert.Equal(115, snapshot.Root.TotalTime);
        Focus(viewer, "Main thread");
        // Only the adjustments under Main thread go, so Main is back at 100 ms while Worker keeps
        // its 20 ms.
        Assert.True(Run<RemoveAdjustmentsUnderNodeAction>(viewer));
        Assert.Equal(new[] {100.0, 20.0}, snapshot.Root.Children.Select(thread => thread.TotalTime));
        Assert.True(Run<FlushAdjustmentsActionHandler>(viewer));
        Assert.Equal(110, snapshot.Root.TotalTime);
        // After the flush, Main thread's 100 ms of 110 ms is 90.91%.
        Assert.StartsWith("90.91% Main thread - 100 ms", Focused(tree));
      }));
    }

    [Fact]
    public void MarkAssemblyAsSystemAddsOrRemovesTheModuleInTheSettingsThatMyCodeNavigationReads()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        var modules = viewer.Get<SystemModulesOptionsManager>();
        Func<string> text = () => Lifetimes.Using(lifetime =>
        {
          var presentation = new ActionPresentation();
          // The handler's Update is called directly so its presentation text can be read. The text
          // is null when Update returns false, as on a thread node.
          return new MarkAssemblyAsSystemActionHandler().Update(viewer.Get<DataContexts>().CreateOnActiveControl(lifetime), presentation, null) ? presentation.Text : null;
        });
        Focus(viewer, "Main thread");
        Assert.Null(text());
        Focus(viewer, ParseInMain);
        Assert.Equal("Filter functions from assembly 'App.dll'", text());
        Assert.True(Run<MarkAssemblyAsSystemActionHandler>(viewer));
        Assert.True(modules.IsSystemModule("App"));
        Assert.Equal("Don't filter functions from assembly 'App.dll'", text());
        Focus(viewer);
        // With App marked as system, the focus stays on the root, so no unfiltered call was found.
        Assert.True(Run<NavigateNextUnfilteredNodeAction>(viewer));
        Assert.StartsWith("100.00% All threads", Focused(tree));
        // The marking is written to the settings file, which RunOnSnapshot strips before later
        // runs.
        Assert.Contains("SystemModulesSettings.Modules=", System.IO.File.ReadAllText(JetBrains.Application.Settings.Store.Implementation.SettingsStore.File));

        Focus(viewer, SaveInMain.Concat(new[] {"System.IO.File.WriteAllText()"}).ToArray());
        // System.IO starts out as a system module, so the command first offers to remove it.
        // System.Xml stays marked.
        Assert.Equal("Don't filter functions from assembly 'System.IO.dll'", text());
        Assert.True(Run<MarkAssemblyAsSystemActionHandler>(viewer));
        Assert.False(modules.IsSystemModule("System.IO"));
        Assert.True(modules.IsSystemModule("System.Xml"));
        Assert.Equal("Filter functions from assembly 'System.IO.dll'", text());
        Assert.True(Run<MarkAssemblyAsSystemActionHandler>(viewer));
        Assert.True(modules.IsSystemModule("System.IO"));

        Focus(viewer, ParseInMain);
        Assert.True(Run<MarkAssemblyAsSystemActionHandler>(viewer));
        Assert.False(modules.IsSystemModule("App"));
      });
    }

    [Fact]
    public void AddFilterForNodeHidesTheFunctionsCallsAndShowsThemWhenRunAgain()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        Focus(viewer, ParseInMain);
        Assert.True(Run<AddFilterForNodeActionHandler>(viewer));
        Assert.Equal(4, viewer.Get<IFiltersManager>().FilteredFunction.Value.Value);
        // The filtered call's time stays in its parent: ExecutionContext.Run keeps 95 of 110 ms,
        // which is 86.36%, and the focus moves to it.
        Assert.StartsWith("86.36% System.Threading.ExecutionContext.Run()", Focused(tree));
        tree.SelectedNode.Expand();
        Assert.Equal(new[] {"App.Worker.Save()"}, tree.SelectedNode.Nodes.Cast<TreeNode>().Select(n => n.Text.Split(' ')[1]));
        Focus(viewer, "Worker");
        // Worker's only call is the filtered Parse, so Worker shows no children.
        Assert.Empty(tree.SelectedNode.Nodes);
        // Running the command again on a node without a function brings the hidden calls back.
        Assert.True(Run<AddFilterForNodeActionHandler>(viewer));
        tree.SelectedNode.Expand();
        Assert.Equal(new[] {"App.Worker.Parse()"}, tree.SelectedNode.Nodes.Cast<TreeNode>().Select(n => n.Text.Split(' ')[1]));
      });
    }
  }
}
