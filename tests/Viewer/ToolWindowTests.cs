/*
 * Opens tool windows and the source preview on source.dtp through the action manager and checks
 * the text they show as the focused call changes. RunOnSnapshot writes Program.cs beside the
 * snapshot before starting, and View takes the snapshot view from the active control's data
 * context. Focus walks first children down from the root, and Show finds the frame by title and
 * the control by name. WaitFor pumps messages for up to three seconds for text that fills in
 * later. One test loads a snapshot from a text file directly, without starting the viewer.
 */
using JetBrains.DotTrace.Features.ActivityTracking;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.ActivityTrackingNew;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotTrace.Actions;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.Overview.RealtimeChart;
using JetBrains.dotTrace.SubsystemsManagement.Integration.Components;
using JetBrains.dotTrace.ViewingServices.ToolWindows;
using JetBrains.SourceView.SourceViewUI;
using JetBrains.SourceView.SourceViewUI.Actions;
using JetBrains.SourceView.WPF.ToolWindow;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The tool windows on tests/Viewer/Data/source.dtp: Main thread > Main (App, 100 ms, Program.cs:3) > Work (App, 80 ms
  /// in 4 calls, Program.cs:8) > Thread.Sleep (mscorlib, 60 ms, no source); Worker > Thread.Sleep (50 ms). Program.cs is
  /// written beside the snapshot.</summary>
  public class ToolWindowTests
  {
    private const string Source = "namespace App {\n  class Program {\n    static void Main() {\n      Work(1);\n    }\n\n    static void Work(int n) {\n\tSleep(n); // work\n    }\n  }\n}\n";

    private static void RunOnSnapshot(Action<ViewerUnderTest, ISnapshotView> test)
    {
      var path = OpenSnapshotTests.Data("source.dtp");
      // The file is rewritten before every run, so each test starts from the same text.
      File.WriteAllText(Path.Combine(Path.GetDirectoryName(path), "Program.cs"), Source);
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => viewer.Get<ISnapshotManager>().CurrentSnapshot.Value != null);
        test(viewer, View(viewer));
      }, path);
    }

    private static ISnapshotView View(ViewerUnderTest viewer)
    {
      var manager = viewer.Get<ActionManager>();
      // The data context lives only for the Using lifetime; the view read from it is returned and
      // used after that.
      return JetBrains.DataFlow.Lifetimes.Using(lifetime => manager.DataContexts.CreateOnActiveControl(lifetime).GetData(PerformanceDataConstants.SnapshotView));
    }

    /// <summary>Focuses the call down the first children of the all-threads root, <paramref name="depth"/> steps.</summary>
    private static void Focus(ISnapshotView view, int depth)
    {
      var node = view.FocusedNode;
      while (node.Parent != null) node = node.Parent;
      // Depth 1 is Main thread, 2 Main, 3 Work and 4 Thread.Sleep; Children[0] throws
      // ArgumentOutOfRangeException on a node with no children.
      for (var i = 0; i < depth; i++) node = node.Children[0];
      view.FocusedNode = node;
    }

    /// <summary>Shows the tool window through the action manager; the control named <paramref name="name"/> in the frame titled <paramref name="title"/>.</summary>
    private static T Show<T, TAction>(ViewerUnderTest viewer, string title, string name) where T : Control
    {
      Assert.True(viewer.Get<ActionManager>().ExecuteAction(ActionManager.IdOf(typeof(TAction))));
      // Single throws unless exactly one visible form has the title, and below, unless exactly one
      // control in its nested tree has the name.
      var frame = Application.OpenForms.Cast<Form>().Single(f => f.Text == title && f.Visible);
      return (T) frame.Controls.Find(name, true).Single();
    }

    private static void WaitFor(Control control, string text)
    {
      // PumpUntil returns at the timeout without failing, so the Assert.Contains that follows is
      // what reports missing text.
      ViewerUnderTest.PumpUntil(() => control.Text.Contains(text), 3000);
      Assert.Contains(text, control.Text);
    }

    [Fact]
    public void AFunctionNamesItsSourceFileRelativeToTheSnapshotOrAbsoluteWithOrWithoutALine()
    {
      var path = Path.Combine(Path.GetDirectoryName(OpenSnapshotTests.Data("source.dtp")), "functions.dtp");
      File.WriteAllText(path, "DTPF 2\n[functions]\n1 App App.A(int a, int b) @ src/A.cs\n2 App App.B() @ " + Path.Combine(Path.GetDirectoryName(path), "abs", "B.cs") + ":12\n3 App App.C() @ C.cs:x\n4 App App.D()\n");
      var snapshot = JetBrains.dotTrace.SnapShotApi.Performance.PerformanceSnapshot.Load(JetBrains.Util.FileSystemPath.Parse(path), false);
      Func<int, string> source = id =>
      {
        var function = snapshot.GetFunction(new JetBrains.dotTrace.SnapShotApi.Performance.FunctionId(id));
        // The snapshot's directory is replaced by "~" so the expected strings do not depend on
        // where tests run; "-" marks a function with no source file.
        return function.Signature + " " + (function.SourceFile == null ? "-" : function.SourceFile.FullPath.Replace(Path.GetDirectoryName(path), "~")) + " " + function.Line;
      };
      Assert.Equal(new[] {"App.A(int a, int b) ~/src/A.cs 0", "App.B() ~/abs/B.cs 12", "App.C() ~/C.cs:x 0", "App.D() - 0"}, Enumerable.Range(1, 4).Select(source));
    }

    [Fact]
    public void SourceViewShowsTheFocusedFunctionsFileAtItsLineAndNoSourceWhereTheSnapshotHasNone()
    {
      RunOnSnapshot((viewer, view) =>
      {
        Focus(view, 3);
        var source = Show<SourceCodeView, SourceViewWindowActionHandler>(viewer, "Source View", "SourceCodeView");
        WaitFor(source, "static void Work(int n)");
        Assert.Equal("    Sleep(n); // work", source.SelectedText);
        Focus(view, 4);
        // Thread.Sleep in mscorlib has no source in the snapshot, so the view switches to "No
        // source".
        ViewerUnderTest.PumpUntil(() => source.Text == "No source", 3000);
        Assert.Equal("No source", source.Text);
      });
    }

    [Fact]
    public void SnapshotOverviewShowsTheEnvironmentAndEachThreadsTime()
    {
      RunOnSnapshot((viewer, view) =>
      {
        var overview = Show<TextBox, SnapshotOverviewActionHandler>(viewer, "Snapshot Overview", "SnapshotOverview");
        WaitFor(overview, "Total: 150 ms");
        // Total 150 ms is Main thread 100 plus Worker 50, and 100 / 150 gives 66.67%.
        Assert.Equal(new[] {"source.dtp", "", "ProfilingType: Sampling", "", "Threads: 2", "  Main thread: 100 ms (66.67%)", "  Worker: 50 ms (33.33%)", "Total: 150 ms"},
          overview.Lines);
      });
    }

    [Fact]
    public void SubsystemBarSplitsTheOwnTimesOfTheActiveViewBetweenSystemModulesAndUserCode()
    {
      RunOnSnapshot((viewer, view) =>
      {
        var bar = Show<TextBox, SubsystemBarWindowActionHandler>(viewer, "Subsystems", "SubsystemBarWindow");
        WaitFor(bar, "User code");
        // User code is the own time of Main (100 - 80 = 20 ms) and of Work (20 ms), 40 ms. System
        // is the 60 ms and 50 ms of Thread.Sleep, 110 ms. Out of 150 ms that gives 26.67% and
        // 73.33%.
        Assert.Equal(new[] {"System    ###############      73.33% 110 ms", "User code #####                26.67% 40 ms"}, bar.Lines);
      });
    }

    [Fact]
    public void SampleWindowFollowsTheFocusedCall()
    {
      RunOnSnapshot((viewer, view) =>
      {
        Focus(view, 3);
        var sample = Show<TextBox, SampleWindowActionHandler>(viewer, "Sample", "SampleWindow");
        WaitFor(sample, "App.Program.Work(int)");
        // Work's 80 ms over 4 calls gives 20 ms per call, and its own time is 80 minus Sleep's 60,
        // also 20 ms.
        Assert.Equal(new[] {"App.Program.Work(int)", "Calls: 4", "Time: 80 ms", "Own time: 20 ms", "Time per call: 20 ms"}, sample.Lines);
        Focus(view, 1);
        WaitFor(sample, "Main thread");
        // The thread node has no own time, since its whole 100 ms is in Main.
        Assert.Equal("Own time: 0 ms", sample.Lines[3]);
        var frame = sample.FindForm();
        frame.Close();
        Assert.False(frame.Visible);
        // Closing the frame only hides it, and showing the window again returns the same control
        // instance.
        Assert.Same(sample, Show<TextBox, SampleWindowActionHandler>(viewer, "Sample", "SampleWindow"));
      });
    }

    [Fact]
    public void OpenInVisualStudioFindsNoRunningVisualStudioAndStaysDisabled()
    {
      RunOnSnapshot((viewer, view) =>
      {
        Focus(view, 3);
        var manager = viewer.Get<ActionManager>();
        Assert.False(manager.ExecuteAction(ActionManager.IdOf(typeof(OpenFileInVisualStudioBaseActionHandler))));
        // The condition never holds, so this pumps messages for the full 300 ms before checking
        // that the action still does not run.
        ViewerUnderTest.PumpUntil(() => false, 300);
        Assert.False(manager.ExecuteAction(ActionManager.IdOf(typeof(OpenFileInVisualStudioBaseActionHandler))));
      });
    }

    [Fact]
    public void SourcePreviewOfTheActiveTabMovesRightAndBottomHidesAndComesBack()
    {
      RunOnSnapshot((viewer, view) =>
      {
        var manager = viewer.Get<ActionManager>();
        // Tracking is allowed so that the orientation changes show up in
        // ActivityTrackingTests.Reports below.
        viewer.Get<IActivityTrackingManager>().TrackingState.Value = ActivityTrackingState.Allowed;
        var tab = viewer.Get<ITabManager>().ActiveTab.Value;
        var preview = viewer.Get<IUIManager>().SourceCodeView;
        Assert.Same(tab.ContainerControl, preview.Parent);
        // At start the preview is docked at the bottom of the active tab's container.
        Assert.Equal(DockStyle.Bottom, preview.Dock);
        Focus(view, 3);
        WaitFor(preview, "static void Work(int n)");
        Assert.Equal("    Sleep(n); // work", preview.SelectedText);
        Assert.True(manager.ExecuteAction("SourceViewerMenu.Horizontal"));
        Assert.Equal(DockStyle.Right, preview.Dock);
        Assert.True(manager.ExecuteAction("SourceViewerMenu.Toggle"));
        Assert.Null(preview.Parent);
        // Toggling back brings the preview back with its last orientation, Right.
        Assert.True(manager.ExecuteAction("SourceViewerMenu.Toggle"));
        Assert.Equal(DockStyle.Right, preview.Dock);
        Assert.Same(tab.ContainerControl, preview.Parent);
        Assert.True(manager.ExecuteAction("SourceViewerMenu.Vertical"));
        Assert.Equal(DockStyle.Bottom, preview.Dock);
        Assert.True(manager.ExecuteAction("SourceViewerMenu.Hide"));
        Assert.Null(preview.Parent);
        // Each of the five changes is reported with the state it leads to, in order: Horizontal,
        // Toggle, Toggle, Vertical, Hide.
        Assert.Equal(new[] {"Right", "Hidden", "Right", "Bottom", "Hidden"}.Select(value => "view Action ChangeSourcePreviewOrientation " + value),
          ActivityTrackingTests.Reports().Where(r => r.StartsWith("view Action ChangeSourcePreviewOrientation")));
        Assert.True(manager.ExecuteAction("SourceViewerMenu.Vertical"));
        // With the tab's ShowSourceView off, the preview stays detached even after Vertical, and
        // Toggle no longer applies.
        tab.ShowSourceView.Value = false;
        Assert.Null(preview.Parent);
        Assert.False(manager.ExecuteAction("SourceViewerMenu.Toggle"));
      });
    }

    [Fact]
    public void TabSizeIsNeverEnabledAndRunAnywaySetsThePreviewsTabSize()
    {
      RunOnSnapshot((viewer, view) =>
      {
        var manager = viewer.Get<ActionManager>();
        // The executable action is taken before the check, because ExecuteAction returns false for
        // it while ExecuteActionUnsafe below runs it anyway.
        var action = manager.GetExecutableAction(ActionManager.IdOf(typeof(SetTabSize2ActionHandler)));
        Assert.False(manager.ExecuteAction(ActionManager.IdOf(typeof(SetTabSize2ActionHandler))));
        Focus(view, 3);
        var preview = viewer.Get<IUIManager>().SourceCodeView;
        WaitFor(preview, "static void Work(int n)");
        manager.ExecuteActionUnsafe(action);
        Assert.Equal(2, preview.TabSize);
        Assert.Equal("  Sleep(n); // work", preview.SelectedText);
      });
    }

    [Fact]
    public void InInternalModeViewEndsWithWelcomeScreenWhichShowsTheHomeToolWindow()
    {
      // The variable is set before Run starts the viewer and cleared in the finally, so later
      // tests start without internal mode.
      Environment.SetEnvironmentVariable(Zones.InternalModeVariable, "1");
      try
      {
        ViewerUnderTest.Run(viewer =>
        {
          var view = (ToolStripMenuItem) viewer.MainWindow.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "&View");
          // The menu is opened before its items are read; the last item must be Welcome screen.
          view.ShowDropDown();
          Assert.Equal("Welcome screen", view.DropDownItems[view.DropDownItems.Count - 1].Text);
          Show<Panel, JetBrains.dotTrace.Viewer.Impl.Internal.WelcomeScreenWindowActionHandler>(viewer, "Home", "WelcomeScreen");
        });
      }
      finally { Environment.SetEnvironmentVariable(Zones.InternalModeVariable, null); }
    }
  }
}
