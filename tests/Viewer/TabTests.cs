/*
 * Drives the tab commands of the viewer on navigate.dtp through the ActionManager and simulated
 * keys, then checks the tab titles, the index of the active tab and the root and text of the
 * active view. RunOnSnapshot starts the viewer with the snapshot on its command line and waits for
 * it to load. Run executes an action by its handler type and returns whether it ran, so false
 * marks a command that does not apply in that state. Focus and ActiveView reach the view through
 * the PerformanceTabTracker, and CreateThreadTab answers the command's prompt from a timer.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Actions;
using JetBrains.Common.UI.Shell.Standalone.TabLayout;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.Actions;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.dotTrace.Viewer.Actions.Internal;
using JetBrains.dotTrace.Viewer.Components.TabLayout;
using JetBrains.dotTrace.Viewer.Impl;
using JetBrains.Util;
using JetBrains.UI.ActionSystem.Actions;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The tabs of tests/Viewer/Data/navigate.dtp (two threads, Main thread and Worker; see NavigateTests).</summary>
  public class TabTests
  {
    private static void RunOnSnapshot(Action<ViewerUnderTest, PerformanceTabTracker> test)
    {
      ViewerUnderTest.Run(viewer =>
      {
        // PumpUntil gives up after its default ten seconds without failing; if the snapshot never
        // loads, Current is still null and the call below throws.
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        test(viewer, OpenSnapshotTests.Current(viewer).ComponentContainer.GetComponent<PerformanceTabTracker>());
      }, OpenSnapshotTests.Data("navigate.dtp"));
    }

    /// <summary>
    /// Returns ExecuteAction's result for the id that IdOf gives for the handler type T; tests read
    /// false as the command not applying.
    /// </summary>
    private static bool Run<T>(ViewerUnderTest viewer) { return viewer.Get<ActionManager>().ExecuteAction(ActionManager.IdOf(typeof(T))); }

    /// <summary>
    /// Goes through two Values, so it throws NullReferenceException when there is no active tab
    /// data sink or no active tab.
    /// </summary>
    private static ISnapshotView ActiveView(PerformanceTabTracker tracker) { return tracker.ActiveTabDataSink.Value.ActiveTab.Value.View; }

    /// <summary>Focuses the node of the path, from the root of the active view.</summary>
    private static void Focus(PerformanceTabTracker tracker, params string[] path)
    {
      var view = ActiveView(tracker);
      // The walk climbs to the root from whatever node is focused, so the path always counts from
      // the root and not from the current focus.
      var node = view.FocusedNode;
      while (node.Parent != null) node = node.Parent;
      // Each name takes the first child whose function name matches; First throws
      // InvalidOperationException when a level has no such child.
      foreach (var name in path) node = node.Children.First(child => child.Data.Data.Name == name);
      view.FocusedNode = node;
    }

    private static string[] Tabs(ViewerUnderTest viewer) { return viewer.Get<ITabManager>().Tabs.Select(tab => tab.Text.Value.Text).ToArray(); }

    private static int Active(ViewerUnderTest viewer)
    {
      var manager = viewer.Get<ITabManager>();
      // IndexOf gives -1 when the active tab is not in the list; Home is 0 and All threads is 1.
      return manager.Tabs.IndexOf(manager.ActiveTab.Value);
    }

    /// <summary>
    /// One name for each level below the all-threads root, five in all; the five Children[0] steps
    /// in the Assert.Same below reach the same node.
    /// </summary>
    private static readonly string[] Parse = {"Main thread", "App.Program.Main()", "System.Threading.Tasks.Task.Run()", "System.Threading.ExecutionContext.Run()", "App.Worker.Parse()"};

    [Fact]
    public void OpenInNewTabRootsATabAtTheNodeAtAllCallsOfItsFunctionOrAtThePublicFunctionsUnderIt()
    {
      RunOnSnapshot((viewer, tracker) =>
      {
        // On a thread node, neither a new tab nor a public-functions tab applies.
        Focus(tracker, "Main thread");
        Assert.False(Run<OpenNewTabActionHandler>(viewer));
        Assert.False(Run<OpenNewMultirootPublicFunctionsTabActionHandler>(viewer));
        Focus(tracker, Parse);
        Assert.True(Run<OpenNewTabActionHandler>(viewer));
        // The new tab goes after Home (0) and All threads (1), so it sits at index 2 and becomes
        // active.
        Assert.Equal(2, Active(viewer));
        // The tab's root is the same node object as in the snapshot tree, not a copy.
        Assert.Same(OpenSnapshotTests.Current(viewer).Root.Children[0].Children[0].Children[0].Children[0].Children[0], ActiveView(tracker).Root);
        // The tab shows only the focused call: 50 ms in 2 calls, 100% of its own root.
        Assert.Equal("100.00% App.Worker.Parse() - 50 ms - 2 calls", ((TreeView) ActiveView(tracker).Control).Nodes[0].Text);

        viewer.Get<ITabManager>().ActiveTab.Value = viewer.Get<ITabManager>().Tabs[1];
        // From All threads, the merged tab sums every call of Parse. That gives 60 ms in 3 calls,
        // one call and 10 ms more than the node at the Parse path.
        Assert.True(Run<OpenNewTabMergedActionHandler>(viewer));
        Assert.Equal("100.00% App.Worker.Parse() - 60 ms - 3 calls", ((TreeView) ActiveView(tracker).Control).Nodes[0].Text);

        viewer.Get<ITabManager>().ActiveTab.Value = viewer.Get<ITabManager>().Tabs[1];
        Focus(tracker, "Main thread", "App.Program.Main()");
        // Each public function under Main becomes a root of its own, in the order asserted below.
        Assert.True(Run<OpenNewMultirootPublicFunctionsTabActionHandler>(viewer));
        Assert.Equal(new[] {"System.Threading.Tasks.Task.Run()", "App.Worker.Parse()", "App.Worker.Save()", "System.IO.File.WriteAllText()"},
          ActiveView(tracker).Root.Children.Select(node => node.Data.Name));
        // Run again with the public-functions tab active, the command does not apply and opens no
        // tab.
        Assert.False(Run<OpenNewMultirootPublicFunctionsTabActionHandler>(viewer));
        // Titles name the root function. The merged tab adds " (merged)", and the multiroot tab
        // reads "Public functions of " followed by the function.
        Assert.Equal(new[] {"Home", "All threads", "App.Worker.Parse()", "App.Worker.Parse() (merged)", "Public functions of App.Program.Main()"}, Tabs(viewer));

        // The navigation walks the tree of the tab shown.
        XInput.Press(viewer.MainWindow, "Control_L", "Right");
        Assert.Equal("App.Worker.Parse()", ActiveView(tracker).FocusedNode.Data.Data.Name);
        // The focused view node's third ancestor wraps the tab's root, so Control+Right stayed
        // inside this tab's tree.
        Assert.Same(ActiveView(tracker).Root, ActiveView(tracker).FocusedNode.Parent.Parent.Parent.Data);
        // In a tab of several roots, merged opens the call itself.
        Assert.True(Run<OpenNewTabMergedActionHandler>(viewer));
        // The merged action on a call in the multiroot tab opens a tab with no " (merged)" suffix.
        Assert.Equal("App.Worker.Parse()", Tabs(viewer).Last());
      });
    }

    /// <summary>Runs Create Thread Tab, answering its prompt; the message shown, if any.</summary>
    private static string CreateThreadTab(ViewerUnderTest viewer, string threadId)
    {
      // A 50 ms timer polls for a visible prompt while the command runs. At the first prompt it
      // stops, types the id into the control named Value and clicks OK through BeginInvoke, so the
      // click runs after the tick returns. The finally disposes the timer whether or not a prompt
      // came.
      var timer = new Timer {Interval = 50};
      timer.Tick += (sender, e) =>
      {
        var prompt = Application.OpenForms.OfType<JetBrains.UI.Controls.Dialogs.PromptWinForm>().FirstOrDefault(form => form.Visible);
        if (prompt == null) return;
        timer.Stop();
        prompt.Controls.Find("Value", true)[0].Text = threadId;
        var ok = (Button) prompt.AcceptButton;
        ok.BeginInvoke(new Action(ok.PerformClick));
      };
      timer.Start();
      // CloseMessageBoxWhile closes each message box the command raises and returns the text of
      // the last one, or null when none showed.
      try { return ViewerUnderTest.CloseMessageBoxWhile(() => Assert.True(Run<CreateThreadTabActionHandler>(viewer))); }
      finally { timer.Dispose(); }
    }

    [Fact]
    public void CreateThreadTabOpensTheCallTreeOfTheThreadOfTheId()
    {
      // The variable is set before RunOnSnapshot starts the viewer, so the internal command exists
      // for the whole run.
      ViewerUnderTest.InInternalMode(() => RunOnSnapshot((viewer, tracker) =>
      {
        // Id 1 names the Worker thread, so no message shows and null comes back.
        Assert.Null(CreateThreadTab(viewer, "1"));
        Assert.Equal(new[] {"Home", "All threads", "Worker"}, Tabs(viewer));
        Assert.Equal(2, Active(viewer));
        Assert.Equal("100.00% Worker - 10 ms - 1 call", ((TreeView) ActiveView(tracker).Control).Nodes[0].Text);
      }));
    }

    [Fact]
    public void CreateThreadTabSaysThatThereIsNoThreadOfAWrongId()
    {
      ViewerUnderTest.InInternalMode(() => RunOnSnapshot((viewer, tracker) =>
      {
        // For an unknown id the message names it, and no tab is added.
        Assert.Equal("There is no thread 2 in the snapshot.", CreateThreadTab(viewer, "2"));
        Assert.Equal(new[] {"Home", "All threads"}, Tabs(viewer));
      }));
    }

    [Fact]
    public void OverviewGoesBackToTheFirstTabAndShowsItsOverviewWhereTheCallTreeCommandsDoNotApply()
    {
      RunOnSnapshot((viewer, tracker) =>
      {
        Focus(tracker, Parse);
        Assert.True(Run<OpenNewTabActionHandler>(viewer));
        viewer.Get<ITabManager>().ActiveTab.Value = viewer.Get<ITabManager>().Tabs[0];
        // Run from Home, Overview moves to index 1, the All threads tab, and turns its view into
        // the overview text.
        Assert.True(Run<Switch2OverviewActionHandler>(viewer));
        Assert.Equal(1, Active(viewer));
        Assert.Equal(ViewType.Overview, tracker.ActiveTabDataSink.Value.ActiveTab.Value.Type);
        // Each thread is listed with its time and share: Worker's 10 ms is 9.09%, so the total is
        // 110 ms.
        Assert.Contains("  Worker - 10 ms - 9.09%", ((TextBox) ActiveView(tracker).Control).Lines);
        // In the overview, call tree commands return false.
        Assert.False(Run<ShowHideZeroPercentActionHandler>(viewer));
        Assert.False(Run<NavigateNextUnfilteredNodeAction>(viewer));
        Assert.False(Run<OpenNewTabActionHandler>(viewer));
      });
    }

    [Fact]
    public void TheTabShortcutsCycleAndCloseTheTabsButTheFirst()
    {
      RunOnSnapshot((viewer, tracker) =>
      {
        Focus(tracker, Parse);
        Run<OpenNewTabActionHandler>(viewer);
        viewer.Get<ITabManager>().ActiveTab.Value = viewer.Get<ITabManager>().Tabs[1];
        Run<OpenNewTabMergedActionHandler>(viewer);
        // Tabs now: Home 0, All threads 1, Parse 2, merged Parse 3; the merged one is active.
        Assert.Equal(3, Active(viewer));
        // Alt+Right from the last tab wraps to Home (0), and Alt+Left from Home wraps to 3, then
        // steps down to 2 and 1.
        Assert.Equal(new[] {0, 3, 2, 1}, new[] {"Right", "Left", "Left", "Left"}.Select(key =>
        {
          XInput.Press(viewer.MainWindow, "Alt_L", key);
          return Active(viewer);
        }));
        XInput.Press(viewer.MainWindow, "Control_L", "F4");
        // Control+F4 on All threads closes nothing, so the count stays at 4.
        Assert.Equal(4, Tabs(viewer).Length);
        XInput.Press(viewer.MainWindow, "Alt_L", "Right");
        XInput.Press(viewer.MainWindow, "Control_L", "F4");
        Assert.Equal(new[] {"Home", "All threads", "App.Worker.Parse() (merged)"}, Tabs(viewer));
        // Closing the Parse tab at index 2 leaves All threads, index 1, active.
        Assert.Equal(1, Active(viewer));
        Run<OpenNewTabActionHandler>(viewer);
        viewer.Get<ITabManager>().ActiveTab.Value = viewer.Get<ITabManager>().Tabs[2];
        // The new Parse tab is appended at index 3, and the merged tab at index 2 is made active.
        // Control+Shift+F4 then closes the Parse tab and keeps Home and All threads.
        XInput.Press(viewer.MainWindow, "Control_L", "Shift_L", "F4");
        Assert.Equal(new[] {"Home", "All threads", "App.Worker.Parse() (merged)"}, Tabs(viewer));
        // With nothing else closable, Close All But This does not apply.
        Assert.False(Run<TabCloseAllButThisAction>(viewer));
        XInput.Press(viewer.MainWindow, "Control_L", "F4");
        Assert.Equal(new[] {"Home", "All threads"}, Tabs(viewer));
        // Once the merged tab is closed, All threads is active, and Close This does not apply to
        // it.
        Assert.False(Run<TabCloseThisAction>(viewer));
      });
    }

    /// <summary>The layout settings manager takes the mode's layout; its window state is WPF's, so under Mono it is not built.</summary>
    [Fact]
    public void TheTabLayoutModeFollowsTheSnapshotNoneOpenedOrInvalid()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var mode = viewer.Get<TabLayoutModeSelector>().CurrentLayoutMode;
        var modes = new System.Collections.Generic.List<LayoutMode> {mode.Value};
        // The list keeps the starting mode and each notified value that differs from the last one
        // kept, so repeats are dropped.
        mode.Advise(EternalLifetime.Instance, value => { if (modes.Last() != value) modes.Add(value); });
        foreach (var name in new[] {"navigate.dtp", "invalid.dtp"})
        {
          bool? opened = null;
          // Open is queued on the application's threading, and the pump below runs messages until
          // it has returned; its result is only waited for, not asserted.
          viewer.Get<JetBrains.Application.IThreading>().Queue("Open", () => opened = viewer.Get<SnapshotOpener>().Open(FileSystemPath.Parse(OpenSnapshotTests.Data(name))));
          ViewerUnderTest.PumpUntil(() => opened != null);
          // Each close brings the mode back to None, which gives the alternating sequence asserted
          // below.
          viewer.Get<ISnapshotManager>().Close();
        }
        // None at start, SnapshotOpened for navigate.dtp, None, InvalidSnapshot for invalid.dtp,
        // None after the last close.
        Assert.Equal(new[] {LayoutMode.None, LayoutMode.SnapshotOpened, LayoutMode.None, LayoutMode.InvalidSnapshot, LayoutMode.None}, modes.ToArray());
      });
    }
  }
}
