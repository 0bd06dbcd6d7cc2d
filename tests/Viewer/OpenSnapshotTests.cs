/*
 * Tests the viewer's ways of opening a snapshot: from the command line, from a file the console
 * profiler saved, by converting a previous-version file, on bad or missing files, and on a file
 * already held. Data copies a data file into a fresh temporary folder, so each test can write
 * beside its copy. Current reads the snapshot manager's current snapshot. Open queues
 * SnapshotOpener.Open on the viewer's threading queue, pumps messages until the open finishes,
 * closes any message box raised meanwhile, and returns that box's text.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.Viewer.Impl;
using JetBrains.Util;
using Xunit;

namespace Tests.Viewer
{
  public class OpenSnapshotTests
  {
    internal static string Data(string name)
    {
      // The source is Viewer/Data/<name> beside the test assembly. The copy goes under
      // "viewer-tests-" plus the first 8 hex digits of a new GUID, so two calls with the same name
      // give two different paths.
      var source = Path.Combine(Path.GetDirectoryName(typeof(OpenSnapshotTests).Assembly.Location), "Viewer", "Data", name);
      var copy = Path.Combine(Path.GetTempPath(), "viewer-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8), name);
      Directory.CreateDirectory(Path.GetDirectoryName(copy));
      File.Copy(source, copy);
      return copy;
    }

    internal static PerformanceSnapshot Current(ViewerUnderTest viewer)
    {
      // The cast lets a null snapshot through as null. A non-performance snapshot would throw
      // InvalidCastException.
      return (PerformanceSnapshot) viewer.Get<ISnapshotManager>().CurrentSnapshot.Value;
    }

    /// <summary>Opens as the program does: queued on the message loop; the text of any message box shown on the way.</summary>
    private static string Open(ViewerUnderTest viewer, string path, out bool result)
    {
      // A null value means the queued open has not finished yet. Once the opener runs, it holds
      // the opener's answer.
      bool? opened = null;
      viewer.Get<IThreading>().Queue("Open", () => opened = viewer.Get<SnapshotOpener>().Open(FileSystemPath.Parse(path)));
      // The pumping runs inside CloseMessageBoxWhile, so a box the opener shows cannot block the
      // wait. Its text becomes the return value, or null when no box appeared.
      var message = ViewerUnderTest.CloseMessageBoxWhile(() => ViewerUnderTest.PumpUntil(() => opened != null));
      result = opened.Value;
      return message;
    }

    [Fact]
    public void TheSnapshotNamedOnTheCommandLineShowsItsCallTreeInATab()
    {
      var path = Data("sample.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        // The window title is the file name followed by the product name.
        Assert.Equal("sample.dtp - " + viewer.BuildApplicationDescriptor().ProductName, viewer.MainWindow.Text);
        Assert.False(Current(viewer).IsNotSaved);
        var tree = viewer.MainWindow.Controls.Find("CallTree", true).OfType<TreeView>().Single();
        var root = tree.Nodes[0];
        // The root counts 150 ms, so the threads show 100/150 = 66.67% and 50/150 = 33.33%.
        Assert.Equal("100.00% All threads - 150 ms - 0 calls", root.Text);
        Assert.Equal(new[] {"66.67% Main thread - 100 ms - 1 call", "33.33% Worker - 50 ms - 1 call"}, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
        // Two expansions reach the main thread's first call. Work(int) then shows 80/150 = 53.33%,
        // and Idle shows 0 ms as 0.00%.
        root.Nodes[0].Expand();
        root.Nodes[0].Nodes[0].Expand();
        Assert.Equal(new[] {"53.33% Sample.Program.Work(int) - 80 ms - 4 calls", "0.00% Sample.Program.Idle() - 0 ms - 1 call"},
          root.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

        // The context is built on the active control. The focused-node provider is expected to be
        // the root node's Tag, which means the root is selected.
        var context = viewer.Get<DataContexts>().CreateOnActiveControl(null);
        Assert.Same(Current(viewer), context.GetData(JetBrains.dotTrace.SnapShotApi.Performance.DataConstants.Snapshot));
        Assert.Same(root.Tag, context.GetData(UIModelDataConstants.FocusedNodeProvider));
        Assert.Same(Current(viewer).Root, context.GetData(JetBrains.dotTrace.SnapShotViews.Model.DataConstants.RootNodeProvider).Root);
        Assert.IsType<CallTreeView>(context.GetData(PerformanceDataConstants.SnapshotView));
      }, path);
    }

    [Fact]
    public void ASnapshotTheConsoleProfilerSavedOpensWithItsThreads()
    {
      // profiled.dtp goes into a fresh temporary folder that holds its own copy of sample.dtp.
      var path = Path.Combine(Path.GetDirectoryName(Data("sample.dtp")), "profiled.dtp");
      var profiler = Path.Combine(Path.GetDirectoryName(typeof(OpenSnapshotTests).Assembly.Location), "../../../src/ConsoleProfiler/bin/Release/ConsoleProfiler.exe");
      // The profiler runs under mono and profiles /bin/sh running sleep 0.2. WaitForExit makes
      // sure the snapshot is saved before the viewer is started on it.
      System.Diagnostics.Process.Start("mono", "\"" + profiler + "\" start --framework=NetCore --save-to=" + path + " -- /bin/sh -c \"sleep 0.2\"").WaitForExit();
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        // The snapshot is expected to hold exactly one thread, named starting with "Thread ".
        Assert.StartsWith("Thread ", Current(viewer).Root.Children.Single().Name);
        Assert.Equal("dash", Current(viewer).GetFunction(Current(viewer).Root.Children[0].Children[0].FunctionId).Module);
      }, path);
    }

    [Fact]
    public void ASnapshotOfThePreviousVersionIsConvertedBesideItAndOpenedAlsoAgain()
    {
      var path = Data("previous.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        bool result;
        // A null message means no box was shown during conversion and opening.
        Assert.Null(Open(viewer, path, out result));
        // ChangeExtension turns "previous.dtp" into "previous.Converted.dtp", beside the original.
        var converted = Path.ChangeExtension(path, "Converted.dtp");
        Assert.True(File.Exists(converted));
        Assert.Equal(converted, Current(viewer).IndexFile.FullPath);
        Assert.Equal(2, Current(viewer).Root.Children.Count);
        viewer.Get<ISnapshotManager>().Close();
        // After closing, opening the same original again is expected to open the converted copy
        // once more.
        Assert.Null(Open(viewer, path, out result));
        Assert.Equal(converted, Current(viewer).IndexFile.FullPath);
      });
    }

    [Fact]
    public void AnUnrecognisedOrUnreadableFileShowsItsErrorAndOpensNothing()
    {
      var text = Path.Combine(Path.GetDirectoryName(Data("sample.dtp")), "notes.txt");
      File.WriteAllText(text, "not a snapshot");
      var broken = Path.Combine(Path.GetDirectoryName(text), "broken.dtp");
      // A version 2 header followed by a call-tree line that cannot be read.
      File.WriteAllText(broken, "DTPF 2\n[calltree Main]\n1 x 1\n");
      var damaged = Path.Combine(Path.GetDirectoryName(text), "damaged.dtp");
      // A version 1 header with a section name that is not recognised, which goes down the
      // previous-version conversion path.
      File.WriteAllText(damaged, "DTPF 1\n[bogus]\n");
      ViewerUnderTest.Run(viewer =>
      {
        bool result;
        Assert.StartsWith("The format of the snapshot file is not recognized\n'notes.txt' is not", Open(viewer, text, out result));
        // The opener still answers true for the unrecognised text file; the failure shows only in
        // the message box.
        Assert.True(result);
        Assert.StartsWith("Cannot read snapshot file\nBad call-tree line", Open(viewer, broken, out result));
        // A path that does not exist gives the same "Cannot read" opening as the broken file.
        Assert.StartsWith("Cannot read snapshot file\n", Open(viewer, text + ".missing", out result));
        // A file of the previous version that fails to convert opens nothing and leaves no converted copy.
        Assert.Equal("Failed to perform convertor for snapshot data from the previous version of Profiler: Unknown section 'bogus'", Open(viewer, damaged, out result));
        Assert.False(File.Exists(Path.ChangeExtension(damaged, "Converted.dtp")));
        // None of the four files left a snapshot open.
        Assert.Null(Current(viewer));
      });
    }

    [Fact]
    public void TheFileOpenHereOrHeldByAnotherViewerIsNotOpenedAgain()
    {
      // Each Data call makes its own folder, so path and held are two distinct copies.
      var path = Data("sample.dtp");
      var held = Data("sample.dtp");
      // A live process whose id names the record file stands for the other viewer. It is killed in
      // finally so it does not outlive the test.
      var other = System.Diagnostics.Process.Start("sleep", "30");
      try
      {
        Directory.CreateDirectory(RemoteInstancesManager.Folder);
        // The record file is named "<pid>.txt" and claims held through its SnapshotFullPath line.
        File.WriteAllText(Path.Combine(RemoteInstancesManager.Folder, other.Id + ".txt"), "SnapshotFullPath=" + held + "\n");
        ViewerUnderTest.Run(viewer =>
        {
          bool result;
          Open(viewer, held, out result);
          // The opener declines held because the other process lists it, and nothing opens.
          Assert.False(result);
          Assert.Null(Current(viewer));
          Open(viewer, path, out result);
          var snapshot = Current(viewer);
          // A second open of the file already shown here answers false and keeps the same snapshot
          // object.
          Open(viewer, path, out result);
          Assert.False(result);
          Assert.Same(snapshot, Current(viewer));
        });
      }
      finally { other.Kill(); }
    }
  }
}
