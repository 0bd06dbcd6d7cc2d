/*
 * Debug actions for a performance snapshot, each registered as an action handler. Update enables
 * an action from data in the context, and Execute acts on that data. One action opens the
 * node-properties form for the focused tree node, and another walks the signature tree loading the
 * nodes of every method. A third runs a whole-snapshot function enumeration as a cancelable task,
 * and a fourth checks for a callee folding provider and prints a header. The last one prompts for
 * a "hexOffset/section" string, loads the function node at that position, and navigates the callee
 * view to it.
 */
using System;
using JetBrains.ActionManagement;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotApi.SignatureTree;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.Find;
using JetBrains.dotTrace.SnapShotViews.Performance.Folding;
using JetBrains.dotTrace.SnapShotViews.Performance.TreeViews;
using JetBrains.dotTrace.Snapshot.Performance.Interface.Section.CallTree;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.Profiler.Snapshot.Interface.Section;
using JetBrains.UI.Application.Progress;
using JetBrains.UI.CommonDialogs;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class DebugInfoActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var node = context.GetData<AbstractTreeNode>(UIModelDataConstants.FocusedNodeProvider);
      // Folded placeholder nodes are excluded, so Execute can use node.Data without another check.
      return node != null && node.Data != null && !(node.Data is ZeroFoldedNode);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var node = context.GetData<AbstractTreeNode>(UIModelDataConstants.FocusedNodeProvider);

      var logicalNode = node.Data;

      var storageNodes = logicalNode.GetStorageNodes();
      // The host is cast directly, so a logical node whose host is not a PerformanceSnapshot
      // throws here.
      var debugData = new DebugPropertiesForm(logicalNode.FId(), (PerformanceSnapshot) logicalNode.Host, storageNodes);

      // Show rather than ShowDialog, so several property windows can stay open while the user
      // works in the tree.
      debugData.Show();
    }
  }

  [ActionHandler]
  public class DebugCheckSigtreeActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var snapshot = context.GetData(DataConstants.Snapshot) as PerformanceSnapshot;
      return snapshot != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var snapshot = context.GetData(DataConstants.Snapshot) as PerformanceSnapshot;
      if (snapshot == null)
      {
        return;
      }
      var tree = snapshot.ComponentContainer.GetComponent<ISignaturesProvider>().Tree;
      var root = tree.Root;

      // The walk is depth-first from the signature tree root, and output goes only to the console.
      ExploreNode(root, snapshot);
    }

    private static void ExploreNode(INamespaceTreeNode node, PerformanceSnapshot host)
    {
      if (!node.IsLeaf)
      {
        // Only class nodes print their name. Namespace-level inner nodes are walked silently.
        if (node.IsClass)
        {
          Console.WriteLine(node.FullName);
        }
        foreach (var child in node.Children)
        {
          ExploreNode(child, host);
        }
      }
      else
      {
        var id = node.MethodInfo.Id;
        // The synthetic root id and the invalid id have no call-tree nodes to load, so they are
        // skipped.
        if (id != FunctionId.RootId && id != FunctionId.Invalid)
        {
          IsAchievable(id, host);
        }
      }
    }

    private static void IsAchievable(FunctionId id, PerformanceSnapshot host)
    {
      // Loading every node for the id checks that it is reachable in storage, and the count is
      // printed.
      var list = host.LoadAllNodes(id);
      Console.WriteLine("Loaded {0} nodes", list.Count);
    }
  }

  [ActionHandler]
  public class DebugCheckSnapshotStructureActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Any snapshot enables the action, but Execute does nothing unless that snapshot is a
      // PerformanceSnapshot.
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var snapshot = context.GetData(DataConstants.Snapshot) as PerformanceSnapshot;
      if (snapshot != null)
      {
        var taskExecutor = context.GetComponent<UITaskExecutor>();
        // EnumerateAllFunctions runs as a single-threaded, cancelable UI task with a progress
        // title.
        taskExecutor.SingleThreaded.ExecuteTask("Total check", TaskCancelable.Yes, snapshot.EnumerateAllFunctions);
      }
    }
  }


  [ActionHandler]
  public class DebugDumpFoldContentActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var clickView = context.GetData(PerformanceDataConstants.SnapshotView) as SnapshotViewBase;
      // Enabled only for views whose tree comes from the callee structure provider.
      return clickView != null && clickView.TreeStructureProvider is CalleeTreeStructureProvider;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var clickView = context.GetData(PerformanceDataConstants.SnapshotView) as SnapshotViewBase;
      if (clickView == null)
      {
        MessageBox.ShowInfo("Current view does not provide Folding facility", "Failed to get folding provider");
        return;
      }

      var foldingProvider = clickView.TreeStructureProvider as CalleeTreeStructureProvider;
      if (foldingProvider == null)
      {
        return;
      }

      // Only the header is written after the view and provider checks pass.
      Console.WriteLine("-- Dump of the fold content --");
    }
  }

  [ActionHandler]
  public class FindByNodeOffsetActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var promptHelper = context.GetComponent<PromptWinFormHelper>();

      var form = promptHelper.GetForm("Find Function by Section Offset", "Offset/Section", string.Empty,
                                   str => str.Length <= 0 ? "The string must not be empty." : null);
      if (!form.ShowDialog())
      {
        return;
      }

      // "1A2F/3" gives offset 0x1A2F (6703) in section 3. The offset must be hex without a "0x"
      // prefix, and parts after the second are ignored.
      var pieces = form.Value.Split(new char[] {'/'});
      long offset;
      var offsetMatches = long.TryParse(pieces[0], System.Globalization.NumberStyles.HexNumber, null, out offset);
      int sectionNumber = 0;
      // A missing section part counts as a parse failure, so input without a slash is rejected.
      var sectionMatches = pieces.Length > 1 && int.TryParse(pieces[1], out sectionNumber);
      if (!offsetMatches || !sectionMatches)
      {
        MessageBox.ShowError("Parameters are not parseable", "");
        return;
      }

      var snapshot = (PerformanceSnapshot) context.GetData(DataConstants.Snapshot);

      var sectionOffset = CallTreeSectionOffset.Construct(offset, sectionNumber);
      var node = snapshot.LoadFunctionNode(sectionOffset);

      var finder = (CalleeViewTreeNodeFinder)context.GetData(UIModelDataConstants.FindBySigProvider);
      // Without a callee finder in the context, the node is still loaded but no navigation
      // happens.
      if (finder != null)
      {
        finder.FindPaths(node);
        var controller = context.GetData(UIModelDataConstants.NavigatorController);
        var sig = snapshot.GetSignature(node.FuId);
        // The controller navigates to the signature of the loaded node's function, using the paths
        // the finder just collected.
        controller.Navigate(sig, finder);
      }
    }
  }
}
