/*
 * UI tests that drive the viewer's call-tree navigation commands on a fixed snapshot by pressing
 * real key chords and reading which node ends up selected. RunOnSnapshot opens a fresh copy of
 * navigate.dtp and waits until it is the current snapshot before handing over the call tree. Walk
 * presses one chord a given number of times and records the focused function after each press.
 * Enabled asks the action manager whether a command would be enabled on the active control, which
 * the tests check at both ends of a walk.
 */
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.dotTrace.Viewer.Actions.Internal;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The navigation commands move the focus of the call tree of tests/Viewer/Data/navigate.dtp:
  /// Main thread > Main (App) > Task.Run (mscorlib, 95 of 100 ms) > ExecutionContext.Run (mscorlib) > Parse (App, 50 ms),
  /// Save (App, 45 ms) > File.WriteAllText (System.IO); Main > Idle (App, 0 ms); Worker > Parse.</summary>
  public class NavigateTests
  {
    /// <summary>
    /// The test body runs only once the snapshot manager reports a current snapshot, so the tree is
    /// filled. Single throws unless exactly one TreeView named "CallTree" exists anywhere in the
    /// main window.
    /// </summary>
    private static void RunOnSnapshot(System.Action<ViewerUnderTest, TreeView> test)
    {
      var path = OpenSnapshotTests.Data("navigate.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => viewer.Get<ISnapshotManager>().CurrentSnapshot.Value != null);
        test(viewer, viewer.MainWindow.Controls.Find("CallTree", true).OfType<TreeView>().Single());
      }, path);
    }

    /// <summary>
    /// Takes the text between the first space and the first " - ". For example, "66.67% Main thread
    /// - 100 ms - 1 call" has its space at 6 and " - " at 18, so Substring(7, 11) gives "Main
    /// thread".
    /// </summary>
    private static string Focused(TreeView tree)
    {
      var text = tree.SelectedNode.Text;
      return text.Substring(text.IndexOf(' ') + 1, text.IndexOf(" - ") - text.IndexOf(' ') - 1);
    }

    private static string[] Walk(ViewerUnderTest viewer, TreeView tree, int presses, params string[] keys)
    {
      // ToArray runs the lazy Select at once, so each press is followed by reading the focus
      // before the next press.
      return Enumerable.Range(0, presses).Select(i => { XInput.Press(viewer.MainWindow, keys); return Focused(tree); }).ToArray();
    }

    private static bool Enabled<T>(ViewerUnderTest viewer)
    {
      var manager = viewer.Get<ActionManager>();
      // The data context lives only for the lifetime that Using opens and ends. The action is
      // looked up by the id registered for type T, and its Update result is returned.
      return Lifetimes.Using(lifetime => manager.GetUpdatableAction(ActionManager.IdOf(typeof(T))).Update(manager.DataContexts.CreateOnActiveControl(lifetime)));
    }

    [Fact]
    public void MyCodeCallsAreTheCallsOutsideSystemModulesInTreeOrder()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        Assert.False(Enabled<NavigatePrevUnfilteredNodeAction>(viewer));
        // Ctrl+Right visits only App calls, stepping over the mscorlib and System.IO frames: Main,
        // Parse, Save, Idle, then the Worker thread's Parse. The sixth press finds no later call,
        // so Parse stays focused.
        Assert.Equal(new[] {"App.Program.Main()", "App.Worker.Parse()", "App.Worker.Save()", "App.Program.Idle()", "App.Worker.Parse()", "App.Worker.Parse()"},
          Walk(viewer, tree, 6, "Control_L", "Right"));
        // Ctrl+Left walks the same calls in reverse and stops at Main, where the backward command
        // is disabled again.
        Assert.Equal(new[] {"App.Program.Idle()", "App.Worker.Save()", "App.Worker.Parse()", "App.Program.Main()"},
          Walk(viewer, tree, 4, "Control_L", "Left"));
        Assert.False(Enabled<NavigatePrevUnfilteredNodeAction>(viewer));
      });
    }

    [Fact]
    public void ImportantCallsAreWhereTheTimeSpreadsDownTheHeaviestCallsAndBackUp()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        // One Ctrl+Right puts the focus on Main, where the walk over important calls starts.
        XInput.Press(viewer.MainWindow, "Control_L", "Right");
        Assert.False(Enabled<NavigatePrevImportantNodeAction>(viewer));
        // From Main, the 95 ms that Task.Run carries splits only at ExecutionContext.Run, into
        // Parse (50 ms) and Save (45 ms). The next press goes down the heavier Parse, and the
        // third press stays there.
        Assert.Equal(new[] {"System.Threading.ExecutionContext.Run()", "App.Worker.Parse()", "App.Worker.Parse()"},
          Walk(viewer, tree, 3, "Control_L", "Shift_L", "Right"));
        Assert.Equal(new[] {"System.Threading.ExecutionContext.Run()"}, Walk(viewer, tree, 1, "Control_L", "Shift_L", "Left"));
        Assert.False(Enabled<NavigatePrevImportantNodeAction>(viewer));
      });
    }

    [Fact]
    public void SiblingsAreTheCallsOfTheSameCallerAndTheSubtreeRootIsTheThreadThenAllThreads()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        // Three presses land on Save, the last child of ExecutionContext.Run.
        Walk(viewer, tree, 3, "Control_L", "Right");
        // Save has no later sibling, so Ctrl+Down leaves the focus where it is.
        Assert.Equal(new[] {"App.Worker.Save()", "App.Worker.Save()"}, Walk(viewer, tree, 2, "Control_L", "Down"));
        // Ctrl+Up moves to Parse and then stays on it as the first sibling.
        Assert.Equal(new[] {"App.Worker.Parse()", "App.Worker.Parse()"}, Walk(viewer, tree, 2, "Control_L", "Up"));
        // The first press goes to the thread root, the second to All threads, and the third stays
        // at the top.
        Assert.Equal(new[] {"Main thread", "All threads", "All threads"}, Walk(viewer, tree, 3, "Control_L", "Home"));
      });
    }

    [Fact]
    public void NavigationIsDisabledWithoutASnapshot()
    {
      ViewerUnderTest.Run(viewer =>
      {
        Assert.False(Enabled<NavigateNextUnfilteredNodeAction>(viewer));
        Assert.False(Enabled<Navigate2SubtreeRootActionHandler>(viewer));
        Assert.False(Enabled<ShowHideZeroPercentActionHandler>(viewer));
      });
    }

    [Fact]
    public void TheZeroPercentToggleHidesAndShowsTheCallsThatTookNoTime()
    {
      RunOnSnapshot((viewer, tree) =>
      {
        var manager = viewer.Get<ActionManager>();
        viewer.Get<IActivityTrackingManager>().TrackingState.Value = ActivityTrackingState.Allowed;
        // Four presses reach Idle, the call that took 0 ms.
        Walk(viewer, tree, 4, "Control_L", "Right");
        Assert.Equal("App.Program.Idle()", Focused(tree));
        // Hiding zero-percent calls removes the focused Idle, so the focus moves to its caller
        // Main, which is left with only its Task.Run child.
        Assert.True(manager.ExecuteAction<ShowHideZeroPercentActionHandler>());
        Assert.True(viewer.Get<IFiltersManager>().FilterZeroPercent.Value);
        Assert.Equal("App.Program.Main()", Focused(tree));
        Assert.Single(tree.SelectedNode.Nodes);
        // With Idle hidden, the walk from Main ends on the Worker thread's Parse.
        Assert.Equal(new[] {"App.Worker.Parse()", "App.Worker.Save()", "App.Worker.Parse()"}, Walk(viewer, tree, 3, "Control_L", "Right"));
        // Split(' ')[1] is the word after the percentage in the parent thread's text.
        Assert.Equal("Worker", tree.SelectedNode.Parent.Text.Split(' ')[1]);
        // Showing the zero-percent calls again keeps the focus on the Worker thread's Parse.
        Assert.True(manager.ExecuteAction<ShowHideZeroPercentActionHandler>());
        Assert.Equal("Worker", tree.SelectedNode.Parent.Text.Split(' ')[1]);
        // Idle is visible again, so the backward walk reaches it.
        Assert.Equal(new[] {"App.Program.Idle()"}, Walk(viewer, tree, 1, "Control_L", "Left"));
        // Tracking was allowed earlier, so both toggles are recorded as activity reports, on and
        // then off.
        Assert.Equal(new[] {"view Action FilterZeroPercent True", "view Action FilterZeroPercent False"},
          ActivityTrackingTests.Reports().Where(r => r.StartsWith("view Action")));
      });
    }

    [Fact]
    public void ToggleBacktracesModeFlipsRelativeBacktraces()
    {
      // The toggle runs inside internal mode; one toggle is expected to leave
      // ShowRelativeBacktraces true.
      ViewerUnderTest.InInternalMode(() => ViewerUnderTest.Run(viewer =>
      {
        Assert.True(viewer.Get<ActionManager>().ExecuteAction<ToggleBacktracesModeActionHandler>());
        Assert.True(viewer.Get<IFiltersManager>().ShowRelativeBacktraces.Value);
      }));
    }
  }
}
