/*
 * Checks the line-by-line filter commands on run.dtp against the LineByLineScheduleManager taken
 * from the snapshot's components. Adding the focused method or its class puts it in the filter and
 * writes the pattern to the settings file. A second add, or a remove of something not in the
 * filter, returns false. The LineLevelProfiling command refuses while the method is in the filter
 * and runs again once both entries are gone.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.LineByLineScheduling;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The line-by-line profiling filter: the focused method or its class added and removed, kept in the settings.</summary>
  public class LineLevelFilterTests
  {
    /// <summary>Focuses Sample.Program.Work(int), the first call of the first thread's first call; its signature.</summary>
    internal static FunctionSignature FocusWork(ViewerUnderTest viewer)
    {
      var tree = viewer.MainWindow.Controls.Find("CallTree", true).OfType<TreeView>().Single();
      // Under the root, the first thread is expanded, then its first call, so the first callee of
      // that call can be selected.
      var thread = tree.Nodes[0].Nodes[0];
      thread.Expand();
      thread.Nodes[0].Expand();
      tree.SelectedNode = thread.Nodes[0].Nodes[0];
      // The tree node's Tag holds the view node, whose data carries the signature.
      return ((AbstractTreeNode) tree.SelectedNode.Tag).Data.Signature;
    }

    [Fact]
    public void TheFocusedMethodAndItsClassAreAddedToTheFilterAndRemovedAgain()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null);
        var manager = viewer.Get<ActionManager>();
        var filter = OpenSnapshotTests.Current(viewer).ComponentContainer.GetComponent<LineByLineScheduleManager>();
        // Nothing is focused yet, so adding a method does not run.
        Assert.False(manager.ExecuteAction("AddMethodToFilterPattern"));
        var work = FocusWork(viewer);
        Assert.Equal("Sample.Program.Work(int)", work.ToString());

        Assert.True(manager.ExecuteAction("AddMethodToFilterPattern"));
        Assert.True(filter.IsInLineByLineFilter(work));
        Assert.Contains("LineByLineScheduleSettings.Filter=Sample.Program.Work(int)", File.ReadAllLines(SettingsStore.File));
        Assert.False(manager.ExecuteAction("AddMethodToFilterPattern"));
        Assert.False(manager.ExecuteAction("LineLevelProfiling"));
        Assert.True(manager.ExecuteAction("AddClassToFilterPattern"));
        Assert.True(filter.IsInLineByLineFilter(new FunctionSignature("Sample.Program")));
        Assert.False(manager.ExecuteAction("AddClassToFilterPattern"));

        Assert.True(manager.ExecuteAction("RemoveMethodFromFilterPattern"));
        Assert.False(filter.IsInLineByLineFilter(work));
        // Removing the method leaves the class entry, which still matches the class signature.
        Assert.True(filter.IsInLineByLineFilter(work.ClassSignature));
        Assert.True(manager.ExecuteAction("RemoveClassFromFilterPattern"));
        Assert.False(filter.IsInLineByLineFilter(work.ClassSignature));
        Assert.False(manager.ExecuteAction("RemoveMethodFromFilterPattern"));
        Assert.True(manager.ExecuteAction("LineLevelProfiling"));
      }, OpenSnapshotTests.Data("run.dtp"));
    }
  }
}
