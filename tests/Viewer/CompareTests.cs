/*
 * Tests comparing views in the viewer: the Compare Snapshots popup of tabs from this snapshot and
 * from other viewers, the diff tab's raw and plain views, the message when there is nothing to
 * compare, and the command-line keys that name and mark a snapshot. Helpers take the tab tracker
 * and the tab-root builder from the open snapshot's component container to build tabs, then read
 * the popup's rows and the active list's cells as strings. Another viewer is a sleep process whose
 * ID names an instance file in RemoteInstancesManager.Folder, and Stop removes both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.Util;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>Compare Snapshots: the popup of what to compare with, the diff tab; the command line's keys and hand-on.</summary>
  public class CompareTests
  {
    /// <summary>Ends the process that stood for another viewer, and its viewer-instance file.</summary>
    private static void Stop(Process holder)
    {
      // The instance file is named "<pid>.txt". It is deleted only after the process has exited.
      holder.Kill();
      holder.WaitForExit();
      File.Delete(Path.Combine(RemoteInstancesManager.Folder, holder.Id + ".txt"));
    }

    private static PerformanceTabTracker Tabs(ViewerUnderTest viewer)
    {
      return OpenSnapshotTests.Current(viewer).ComponentContainer.GetComponent<PerformanceTabTracker>();
    }

    /// <summary>
    /// In threads.dtp, index 0 builds the "Main thread" tab and index 1 the "Worker" tab.
    /// </summary>
    private static ITabRoot Thread(ViewerUnderTest viewer, uint thread)
    {
      return OpenSnapshotTests.Current(viewer).ComponentContainer.GetComponent<ITabRootBuilder>().BuildThreadTabRoot(thread);
    }

    /// <summary>Runs Compare Snapshots; the rows of the popup it shows (buttons, labels: "-" for a separator, "(disabled)"
    /// after one that cannot be picked), then picks the row.</summary>
    private static string[] Compare(ViewerUnderTest viewer, string pick)
    {
      Assert.True(viewer.Get<ActionManager>().ExecuteAction("CompareSnapshots"));
      // The popup is the one open form named JetPopupMenu. Its rows are the controls of its first
      // child.
      var menu = Application.OpenForms.Cast<Form>().Single(f => f.Name == "JetPopupMenu");
      var rows = menu.Controls[0].Controls.Cast<Control>().ToList();
      // An empty-text label is a separator and shows as "-". A disabled row gets " (disabled)".
      var shown = rows.Select(row => row is Label && row.Text == "" ? "-" : row.Text + (row.Enabled ? "" : " (disabled)")).ToArray();
      ((Button) rows.Single(row => row.Text == pick)).PerformClick();
      // Clicking a row must close and dispose the popup.
      Assert.True(menu.IsDisposed);
      return shown;
    }

    /// <summary>The rows of the active tab's raw view: call, first time, second time, difference.</summary>
    private static string[][] Diff(ViewerUnderTest viewer, out string[] columns)
    {
      // The raw view of a diff tab is a ListView. Each item's subitems give one row of cells.
      var list = (ListView) Tabs(viewer).ActiveTabDataSink.Value.ActiveTab.Value.View.Control;
      columns = list.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray();
      return list.Items.Cast<ListViewItem>().Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
    }

    [Fact]
    public void TwoTabsOfOneSnapshotCompareInADiffTabWithBothTimesAndTheirDifferencePerCall()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        // The Worker tab is created without being activated, then the main-thread tab is created
        // active. The comparison is therefore Main thread against Worker, and the active tab
        // itself is absent from the popup.
        Tabs(viewer).CreateTab(Thread(viewer, 1), ViewType.CallTree, false);
        Tabs(viewer).CreateTab(Thread(viewer, 0), ViewType.CallTree);
        Assert.Equal(new[] {"Choose Tab to Compare:", "All threads", "Worker", "-", "Open another snapshot and repeat comparison"}, Compare(viewer, "Worker"));

        Assert.Equal("Main thread vs Worker", viewer.Get<ITabManager>().ActiveTab.Value.Text.Value.Text);
        string[] columns;
        var rows = Diff(viewer, out columns);
        Assert.Equal(new[] {"Call", "Main thread, ms", "Worker, ms", "Difference, ms"}, columns);
        // Difference is the second time less the first: 70 − 100 = −30. A call missing on one side
        // has an empty cell and counts as 0, so Idle's 0 and "" give 0.
        Assert.Equal(new[]
        {
          new[] {"Main thread / Worker", "100", "70", "-30"},
          new[] {"  Sample.Program.Main()", "100", "70", "-30"},
          new[] {"    Sample.Program.Work(int)", "80", "70", "-10"},
          new[] {"      System.Threading.Thread.Sleep(int)", "60", "30", "-30"},
          new[] {"    Sample.Program.Idle()", "0", "", "0"},
          new[] {"    Sample.Program.Report()", "", "0", "0"}
        }, rows);
        // Its Plain List page: each function's own time, time and calls, the second's less the first's, by own time.
        var plain = (TreeView) Tabs(viewer).ActiveTabDataSink.Value.OpenView(ViewType.PlainList).View.Control;
        Assert.Equal("Plain List", plain.Parent.Text);
        // Entries are sorted by own-time difference, highest first: Work 20, Idle 0, Report 0,
        // Main −20, Sleep −30. Calls are differences too: Work's −2.
        Assert.Equal(new[]
        {
          "Sample.Program.Work(int) - own 20 ms - -10 ms - -2 calls", "Sample.Program.Idle() - own 0 ms - 0 ms - -1 calls",
          "Sample.Program.Report() - own 0 ms - 0 ms - 1 call", "Sample.Program.Main() - own -20 ms - -30 ms - 0 calls",
          "System.Threading.Thread.Sleep(int) - own -30 ms - -30 ms - -2 calls"
        }, plain.Nodes.Cast<TreeNode>().Select(item => item.Text));
        var view = (PlainView) Tabs(viewer).ActiveTabDataSink.Value.ActiveTab.Value.View;
        // Folding Work's callees adds Sleep's own −30 under Work to its own 20, giving −10. The
        // Sleep entry goes, leaving 4 rows with Work third, after Idle and Report at 0.
        view.FocusedNode = view.Entries[0];
        Assert.True(viewer.Get<ActionManager>().ExecuteAction("FoldCalleesInPlainView"));
        Assert.Equal("Sample.Program.Work(int) - own -10 ms - -10 ms - -2 calls", plain.Nodes[2].Text);
        Assert.Equal(4, plain.Nodes.Count);
        // A diff tab is no side of a comparison.
        Assert.False(viewer.Get<ActionManager>().ExecuteAction("CompareSnapshots"));
      }, OpenSnapshotTests.Data("threads.dtp"));
    }

    [Fact]
    public void TheDiffPlainListOfTwoRootsOfDifferentNamesSetsTheFirstRootsFunctionAgainstTheSecondsCallsOfIt()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        // A tab rooted at the call-tree node three levels below the root is compared with the All
        // threads tab, so the two roots have different names.
        var work = OpenSnapshotTests.Current(viewer).Root.Children[0].Children[0].Children[0];
        Tabs(viewer).CreateTab(OpenSnapshotTests.Current(viewer).ComponentContainer.GetComponent<ITabRootBuilder>()
          .CreateCallTreeNodeTabRoot(work, null, null, false), ViewType.CallTree);
        Compare(viewer, "All threads");

        var plain = (TreeView) Tabs(viewer).ActiveTabDataSink.Value.OpenView(ViewType.PlainList).View.Control;
        Assert.Equal(new[]
        {
          "Sample.Program.Work(int) - own 40 ms - 70 ms - 2 calls", "System.Threading.Thread.Sleep(int) - own 30 ms - 30 ms - 2 calls",
          "Sample.Program.Main() - own 20 ms - 170 ms - 2 calls", "Sample.Program.Idle() - own 0 ms - 0 ms - 1 call",
          "Sample.Program.Report() - own 0 ms - 0 ms - 1 call"
        }, plain.Nodes.Cast<TreeNode>().Select(item => item.Text));
      }, OpenSnapshotTests.Data("threads.dtp"));
    }

    [Fact]
    public void ASnapshotAnotherViewerHoldsComparesThroughTheViewsItPublishes()
    {
      var other = OpenSnapshotTests.Data("threads.dtp");
      // The sleep process gives a real PID for the instance file that will receive a copy of this
      // viewer's published views.
      var holder = Process.Start("sleep", "60");
      try
      {
        ViewerUnderTest.Run(viewer =>
        {
          // The views this viewer publishes while it holds threads.dtp (a tab of all threads, a diff tab, a merged and a
          // public-functions tab) become another viewer's.
          ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
          string error;
          var builder = OpenSnapshotTests.Current(viewer).ComponentContainer.GetComponent<ITabRootBuilder>();
          Tabs(viewer).CreateTab(builder.BuildDiffTabRoot(Thread(viewer, 0), Thread(viewer, 1), out error), ViewType.RawView);
          var root = OpenSnapshotTests.Current(viewer).Root;
          Tabs(viewer).CreateTab(builder.CreateCallTreeNodeTabRoot(root.Children[0].Children[0].Children[0], root, null, true), ViewType.CallTree);
          Tabs(viewer).CreateTab(builder.CreateMultirootTabRoot(root.Children[0].Children[0], root), ViewType.CallTree);
          var published = Path.Combine(RemoteInstancesManager.Folder, Process.GetCurrentProcess().Id + ".txt");
          // The copy waits until the published file mentions the diff tab.
          ViewerUnderTest.PumpUntil(() => File.ReadAllText(published).Contains("vs"));
          // After the copy, threads.dtp is closed and sample.dtp opened, so threads.dtp is held
          // only under the other PID.
          File.Copy(published, Path.Combine(RemoteInstancesManager.Folder, holder.Id + ".txt"));
          viewer.Get<ISnapshotManager>().Close();
          viewer.Get<ISnapshotManager>().Open(FileSystemPath.Parse(OpenSnapshotTests.Data("sample.dtp")));

          // The remote snapshot's tabs follow a separator and a header row naming it.
          Assert.Equal(new[]
          {
            "Choose Tab to Compare:", "-", "Remote snapshot threads.dtp", "All threads", "Main thread vs Worker (disabled)",
            "Sample.Program.Work(int) (merged)", "Public functions of Sample.Program.Main()"
          }, Compare(viewer, "All threads"));
          Assert.Equal("All threads vs threads.dtp: All threads", viewer.Get<ITabManager>().ActiveTab.Value.Text.Value.Text);
          string[] columns;
          var rows = Diff(viewer, out columns);
          // 150 ms here against 170 ms remote gives +20. Sleep, absent remotely under Worker,
          // gives −50.
          Assert.Equal(new[] {"All threads", "150", "170", "+20"}, rows[0]);
          Assert.Equal(new[] {"  Worker", "50", "70", "+20"}, rows.Single(row => row[0] == "  Worker"));
          Assert.Equal(new[] {"    System.Threading.Thread.Sleep(int)", "50", "", "-50"}, rows.Single(row => row[0] == "    System.Threading.Thread.Sleep(int)"));
          // A merged and a public-functions view are built again from the call (and the node) they were made from.
          viewer.Get<ITabManager>().ActiveTab.Value = viewer.Get<ITabManager>().Tabs[1];
          Compare(viewer, "Sample.Program.Work(int) (merged)");
          Assert.Equal(new[] {"All threads / Sample.Program.Work(int)", "150", "150", "0"}, Diff(viewer, out columns)[0]);
          viewer.Get<ITabManager>().ActiveTab.Value = viewer.Get<ITabManager>().Tabs[1];
          Compare(viewer, "Public functions of Sample.Program.Main()");
          // In the public-functions view, Sleep appears only on the remote side, so "" against 60
          // gives +60.
          Assert.Equal(new[] {"  System.Threading.Thread.Sleep(int)", "", "60", "+60"}, Diff(viewer, out columns).Last());
        }, other);
      }
      finally { Stop(holder); }
    }

    [Fact]
    public void WithNothingToCompareItAsksWhetherToOpenAnotherSnapshot()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        // The helper closes the message box and returns its text. The action still reports
        // success, and no tab is added.
        var message = ViewerUnderTest.CloseMessageBoxWhile(() => Assert.True(viewer.Get<ActionManager>().ExecuteAction("CompareSnapshots")));
        Assert.Equal("This is the only open snapshot and you don't have any other tabs. Do you want to open a snapshot to compare with?", message);
        Assert.Equal(new[] {"Home", "All threads"}, viewer.Get<ITabManager>().Tabs.Select(tab => tab.ContainerControl.Text));
      }, OpenSnapshotTests.Data("sample.dtp"));
    }

    [Fact]
    public void TheCommandLineNamesTheSnapshotShownAndTheReasonOfATemporaryOne()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        // /SnapshotName puts its text before the product name in the title. /Reason and /temporary
        // set the reason and mark the snapshot as not saved.
        Assert.Equal("Before/after - " + viewer.BuildApplicationDescriptor().ProductName, viewer.MainWindow.Text);
        Assert.Equal("profiled", OpenSnapshotTests.Current(viewer).Reason);
        Assert.True(OpenSnapshotTests.Current(viewer).IsNotSaved);
        viewer.Get<ISnapshotManager>().Close();
      }, "/SnapshotName:Before/after", OpenSnapshotTests.Data("sample.dtp"), "/Reason:profiled", "/temporary");
    }

    [Fact]
    public void AStartWhoseSnapshotAnotherViewerHoldsShutsDown()
    {
      var held = OpenSnapshotTests.Data("sample.dtp");
      var holder = Process.Start("sleep", "30");
      try
      {
        // An instance file for the live sleep PID claims sample.dtp before this viewer is started
        // with the same file.
        Directory.CreateDirectory(RemoteInstancesManager.Folder);
        File.WriteAllText(Path.Combine(RemoteInstancesManager.Folder, holder.Id + ".txt"), "SnapshotFullPath=" + held + "\n");
        // The exit code is reset so the check below sees only what this run sets. The finally
        // resets it again for later tests.
        Environment.ExitCode = 0;
        ViewerUnderTest.Run(viewer =>
        {
          viewer.LeaveOpen = true;
          ViewerUnderTest.PumpUntil(() => !viewer.MainWindow.Visible);
          // LeaveOpen stays true only if the main window is still visible after the wait.
          viewer.LeaveOpen = !viewer.MainWindow.Visible;
        }, held);
        // The viewer shuts down with the Template status as the process exit code.
        Assert.Equal((int) JetBrains.Application.Environment.ApplicationShutdownRequests.ShutdownErrorStatus.Template, Environment.ExitCode);
      }
      finally
      {
        Environment.ExitCode = 0;
        Stop(holder);
      }
    }
  }
}
