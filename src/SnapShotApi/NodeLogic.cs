using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi.Nodes
{
  public static class NodeLogic
  {
    public static FunctionId FId(this ICallTreeNode<IMeasureNode> node) { return node.Data.FunctionId; }

    /// <summary>Whether the id names none of the snapshot's functions: a node the viewer makes, a thread or the all-threads root.</summary>
    public static bool IsSynthetic(this FunctionId id) { return id.Value == 0; }

    /// <summary>Whether the id names a function, which the commands on a function work on.</summary>
    public static bool IsProcessable(this FunctionId id) { return id.Value != 0; }

    /// <summary>What tells the node's function from others in its tree: its id, or its name where the tree holds no ids (a
    /// comparison's); null for a node of no function.</summary>
    public static object FunctionKey(this ICallTreeNode<IMeasureNode> node)
    {
      return node.Data.FunctionId.IsProcessable() ? node.Data.FunctionId.Value : node.Signature == null ? null : node.Data.Name;
    }

    private static readonly ConditionalWeakTable<CallTreeNode, object> ourRoots = new ConditionalWeakTable<CallTreeNode, object>();

    /// <summary>Marks the root of a snapshot's call tree, whose threads are its call-tree sections.</summary>
    internal static void RegisterRoot(CallTreeNode root) { ourRoots.Add(root, null); }

    private static readonly ConditionalWeakTable<CallTreeNode, CallTreeSectionNode> ourStorage = new ConditionalWeakTable<CallTreeNode, CallTreeSectionNode>();

    /// <summary>The storage nodes a node shows: a call's line, a thread's section header; none for the root of all threads
    /// or a node built from other nodes (such as a merged one).</summary>
    public static List<CallTreeSectionNode> GetStorageNodes(this ICallTreeNode<IMeasureNode> node)
    {
      var snapshotNode = node as SnapshotTreeNode;
      if (snapshotNode != null) return snapshotNode.StorageNodes.ToList();
      var callNode = node as CallTreeNode;
      if (callNode == null || callNode.Parent == null) return new List<CallTreeSectionNode>();
      CallTreeSectionNode stored;
      if (!ourStorage.TryGetValue(callNode, out stored))
      {
        var thread = callNode;
        while (thread.Parent.Parent != null) thread = thread.Parent;
        object unused;
        if (!ourRoots.TryGetValue(thread.Parent, out unused)) return new List<CallTreeSectionNode>();
        Number(thread, thread.Parent.Children.IndexOf(thread));
        ourStorage.TryGetValue(callNode, out stored);
      }
      return new List<CallTreeSectionNode> {stored};
    }

    public static List<CallTreeSectionNode> GetStorageNodes(PerformanceTreeNodeBase node)
    {
      return GetStorageNodes((ICallTreeNode<IMeasureNode>) node);
    }

    /// <summary>The storage nodes none of whose callers is in the list.</summary>
    public static List<CallTreeSectionNode> FindTopNodes(this List<CallTreeSectionNode> nodes)
    {
      var set = new HashSet<CallTreeNode>(nodes.Select(n => n.Node));
      return nodes.Where(n => { for (var c = n.Node.Parent; c != null; c = c.Parent) if (set.Contains(c)) return false; return true; }).ToList();
    }

    /// <summary>Numbers the lines of a thread's section in the order they are stored, the thread's header 0.</summary>
    private static void Number(CallTreeNode thread, int section)
    {
      var offset = 0;
      Action<CallTreeNode, CallTreeSectionOffset> add = null;
      add = (node, left) =>
      {
        var parentOffset = node == thread ? CallTreeSectionOffset.Construct(section, 0) : ourStorage.GetValue(node.Parent, p => null).Offset;
        var stored = new CallTreeSectionNode(node, CallTreeSectionOffset.Construct(section, offset++), left, parentOffset);
        ourStorage.Add(node, stored);
        var previous = stored.Offset;
        foreach (var child in node.Children)
        {
          add(child, previous);
          previous = ourStorage.GetValue(child, c => null).Offset;
        }
      };
      add(thread, CallTreeSectionOffset.Construct(section, 0));
    }
  }
}
