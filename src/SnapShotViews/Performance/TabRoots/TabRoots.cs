using System.Collections.Generic;
using System.Linq;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;

namespace JetBrains.dotTrace.ViewingServices
{
  /// <summary>What a tab shows: its name, and the root of the calls its views show.</summary>
  public interface ITabRoot
  {
    string Name { get; }
    /// <summary>The name in a list of tabs.</summary>
    string ShortName { get; }
    ICallTreeNode<IMeasureNode> RootNode { get; }
  }

  /// <summary>Builds the roots of a snapshot's tabs.</summary>
  public interface ITabRootBuilder
  {
    /// <summary>The root of the thread: the thread's place among the snapshot's threads, from 0; null where there is none.</summary>
    ITabRoot BuildThreadTabRoot(uint threadId);
    bool CanCreateCallTreeNodeTabRoot(ICallTreeNode<IMeasureNode> node);
    /// <summary>A tab rooted at the node, or (merged) at all calls of its function under the host node, merged into one.</summary>
    ITabRoot CreateCallTreeNodeTabRoot(ICallTreeNode<IMeasureNode> node, ICallTreeNode<IMeasureNode> hostNode, ISnapshotView view, bool merged);
    bool CanCreateMultirootTabRoot(ICallTreeNode<IMeasureNode> node, ICallTreeNode<IMeasureNode> hostNode);
    /// <summary>A tab whose roots are the public functions called under the node.</summary>
    ITabRoot CreateMultirootTabRoot(ICallTreeNode<IMeasureNode> node, ICallTreeNode<IMeasureNode> hostNode);
    /// <summary>The differences of the second root's calls from the first's; null, with the error, where they cannot be compared.</summary>
    ITabRoot BuildDiffTabRoot(ITabRoot first, ITabRoot second, out string error);
  }
}

namespace JetBrains.dotTrace.SnapShotViews.Performance.TabRoots
{
  using JetBrains.dotTrace.ViewingServices;

  /// <summary>A tab rooted at one node of the call tree.</summary>
  public class CallTreeNodeTabRoot : ITabRoot
  {
    public CallTreeNodeTabRoot(string name, ICallTreeNode<IMeasureNode> rootNode)
    {
      Name = name;
      RootNode = rootNode;
    }

    public string Name { get; private set; }
    public string ShortName { get { return Name; } }
    public ICallTreeNode<IMeasureNode> RootNode { get; private set; }

    /// <summary>The call a merged or multi-functional root was opened on; null for a root in the call tree.</summary>
    public ICallTreeNode<IMeasureNode> Call { get; set; }
    /// <summary>The node under which a merged root's calls were found.</summary>
    public ICallTreeNode<IMeasureNode> Host { get; set; }
  }

  /// <summary>A tab whose roots are several functions: the children of its <see cref="MultirootNode"/>.</summary>
  public class MultiFunctionalTabRoot : CallTreeNodeTabRoot
  {
    public MultiFunctionalTabRoot(string name, MultirootNode rootNode) : base(name, rootNode) { }
  }

  /// <summary>The node above the roots of a multi-functional tab; its time is that of the node they were found under.</summary>
  public class MultirootNode : CallTreeNode
  {
    public MultirootNode(string name, double totalTime) : base(null, new FunctionId(), name, totalTime, 1) { }
  }

  [SnapshotComponent]
  public class TabRootBuilder : ITabRootBuilder
  {
    private readonly PerformanceSnapshot mySnapshot;

    public TabRootBuilder(PerformanceSnapshot snapshot)
    {
      mySnapshot = snapshot;
    }

    public ITabRoot BuildThreadTabRoot(uint threadId)
    {
      var threads = mySnapshot.Root.Children;
      return threadId < threads.Count ? new CallTreeNodeTabRoot(threads[(int) threadId].Name, threads[(int) threadId]) : null;
    }

    /// <summary>A tab can be rooted at a call of a function, not at a thread or the root of all threads.</summary>
    public bool CanCreateCallTreeNodeTabRoot(ICallTreeNode<IMeasureNode> node)
    {
      return node != null && node.Data.FunctionId.Value != 0;
    }

    public ITabRoot CreateCallTreeNodeTabRoot(ICallTreeNode<IMeasureNode> node, ICallTreeNode<IMeasureNode> hostNode, ISnapshotView view, bool merged)
    {
      if (!merged) return new CallTreeNodeTabRoot(node.Data.Name, node);
      return new CallTreeNodeTabRoot(node.Data.Name + " (merged)", Merge(null, CallsOf(hostNode, node.Data.FunctionId).ToList())) {Call = node, Host = hostNode};
    }

    public bool CanCreateMultirootTabRoot(ICallTreeNode<IMeasureNode> node, ICallTreeNode<IMeasureNode> hostNode)
    {
      return node != null && node.Data.FunctionId.Value != 0 && PublicFunctions(node).Any();
    }

    public ITabRoot CreateMultirootTabRoot(ICallTreeNode<IMeasureNode> node, ICallTreeNode<IMeasureNode> hostNode)
    {
      var root = new MultirootNode("Public functions of " + node.Data.Name, node.Data.TotalTime);
      foreach (var function in PublicFunctions(node))
        Merge(root, CallsOf(node, function).ToList());
      return new MultiFunctionalTabRoot(root.Name, root) {Call = node};
    }

    public ITabRoot BuildDiffTabRoot(ITabRoot first, ITabRoot second, out string error)
    {
      return DiffTabRoot.Create(first, second, out error);
    }

    /// <summary>The functions called under the node from another module (a module's public surface), in tree order.</summary>
    private IEnumerable<FunctionId> PublicFunctions(ICallTreeNode<IMeasureNode> node)
    {
      return Descendants(node).Where(call => call.Data.FunctionId.Value != 0 && Module(call) != Module(call.Parent))
        .Select(call => call.Data.FunctionId).Distinct();
    }

    private string Module(ICallTreeNode<IMeasureNode> node)
    {
      var function = mySnapshot.GetFunction(node.Data.FunctionId);
      return function == null ? null : function.Module;
    }

    private static IEnumerable<ICallTreeNode<IMeasureNode>> Descendants(ICallTreeNode<IMeasureNode> node)
    {
      return node.Children.SelectMany(child => new[] {child}.Concat(Descendants(child)));
    }

    /// <summary>The calls of the function under the node, the outermost ones only (a recursive call lies within them).</summary>
    private static IEnumerable<ICallTreeNode<IMeasureNode>> CallsOf(ICallTreeNode<IMeasureNode> node, FunctionId function)
    {
      return node.Data.FunctionId.Value == function.Value ? new[] {node} : node.Children.SelectMany(child => CallsOf(child, function));
    }

    /// <summary>One node for the calls: the sums of their times and calls, and their calls merged by function.</summary>
    private static CallTreeNode Merge(CallTreeNode parent, IList<ICallTreeNode<IMeasureNode>> calls)
    {
      var first = calls[0].Data;
      var node = new CallTreeNode(parent, first.FunctionId, first.Name, calls.Sum(call => call.Data.TotalTime), calls.Sum(call => call.Data.Calls));
      foreach (var callees in calls.SelectMany(call => call.Children).GroupBy(callee => callee.Data.FunctionId.Value))
        Merge(node, callees.ToList());
      return node;
    }
  }
}
