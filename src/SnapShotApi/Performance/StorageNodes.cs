using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;

namespace JetBrains.DotTrace.DalInterface.Performance.CallTree
{
  /// <summary>Where a call is stored: the index of its call-tree section in the file (0 for the first) and its offset, the
  /// position of its line in that section (0 the section's header, that is the thread; 1 its first call line).
  /// Written, and typed in, as <c>section/offset</c>, the section in hexadecimal.</summary>
  public struct CallTreeSectionOffset : IComparable<CallTreeSectionOffset>
  {
    public long Section { get; private set; }
    public int Offset { get; private set; }

    public static CallTreeSectionOffset Construct(long section, int offset)
    {
      return new CallTreeSectionOffset {Section = section, Offset = offset};
    }

    public int CompareTo(CallTreeSectionOffset other)
    {
      return Section != other.Section ? Section.CompareTo(other.Section) : Offset.CompareTo(other.Offset);
    }

    public override string ToString() { return Section.ToString("X") + "/" + Offset; }
  }

  /// <summary>A call as it is stored: its line of a call-tree section. Its left offset is that of the line stored before
  /// it on its level (its previous sibling, else its caller), its parent offset that of its caller.</summary>
  public class CallTreeSectionNode
  {
    internal CallTreeSectionNode(CallTreeNode node, CallTreeSectionOffset offset, CallTreeSectionOffset leftOffset, CallTreeSectionOffset parentOffset)
    {
      Node = node;
      Offset = offset;
      LeftOffset = leftOffset;
      ParentOffset = parentOffset;
    }

    /// <summary>The call-tree node read from the line.</summary>
    public CallTreeNode Node { get; private set; }
    public FunctionId FuId { get { return Node.FunctionId; } }
    public CallTreeSectionOffset Offset { get; private set; }
    public CallTreeSectionOffset LeftOffset { get; private set; }
    public CallTreeSectionOffset ParentOffset { get; private set; }
    public double TotalTime { get { return Node.TotalTime; } }

    /// <summary>Whether its function is also one of its callers'.</summary>
    public bool IsRecursive
    {
      get
      {
        for (var caller = Node.Parent; caller != null; caller = caller.Parent)
          if (caller.FunctionId.Value != 0 && caller.FunctionId == FuId) return true;
        return false;
      }
    }
  }
}

namespace JetBrains.DotTrace.DalInterface.Performance.Fuids
{
  public static class KnownFunctionId
  {
    /// <summary>The id of the nodes that stand for no function: the root and the threads.</summary>
    public static readonly FunctionId RootId = new FunctionId(0);
    public static readonly FunctionId Invalid = new FunctionId(-1);
  }

  public static class FuidConverter
  {
    /// <summary>The function id of a signature-tree method id (the id of the function's line in the functions section).</summary>
    public static FunctionId ToDotTraceFid(uint methodId) { return FunctionId.Create(methodId); }
  }
}

namespace JetBrains.dotTrace.SnapShotApi.Nodes
{
  /// <summary>The base of the snapshot's call-tree nodes.</summary>
  public abstract class PerformanceTreeNodeBase
  {
    public FunctionSignature Signature { get { return new FunctionSignature(((IMeasureNode) this).Name); } }
    public IEnumerable<ICallTreeNode<IMeasureNode>> GetChildren() { return ((ICallTreeNode<IMeasureNode>) this).Children; }
  }

  /// <summary>A node that stands for stored calls, as the root of a tab: the data and the calls of the first one's call-tree node.</summary>
  public class SnapshotTreeNode : ICallTreeNode<IMeasureNode>
  {
    private SnapshotTreeNode(IList<CallTreeSectionNode> storageNodes) { StorageNodes = storageNodes; }

    /// <summary>The node for the stored calls; null for none.</summary>
    public static SnapshotTreeNode CreateNode(IList<CallTreeSectionNode> storageNodes, PerformanceSnapshot snapshot)
    {
      return storageNodes.Count == 0 || storageNodes.Contains(null) ? null : new SnapshotTreeNode(storageNodes);
    }

    public IList<CallTreeSectionNode> StorageNodes { get; private set; }
    public IMeasureNode Data { get { return StorageNodes[0].Node; } }
    public ICallTreeNode<IMeasureNode> Parent { get { return null; } }
    public IEnumerable<ICallTreeNode<IMeasureNode>> Children { get { return StorageNodes[0].Node.Children; } }
    public FunctionSignature Signature { get { return new FunctionSignature(Data.Name); } }
  }
}

namespace JetBrains.dotTrace.SnapShotApi.Performance
{
  public partial struct FunctionId
  {
    public static FunctionId Create(uint value) { return new FunctionId((int) value); }
    public static bool operator ==(FunctionId a, FunctionId b) { return a.Value == b.Value; }
    public static bool operator !=(FunctionId a, FunctionId b) { return a.Value != b.Value; }
    public override bool Equals(object obj) { return obj is FunctionId && (FunctionId) obj == this; }
    public override int GetHashCode() { return Value; }
  }

  public sealed class RawSnapshot
  {
    public RawSnapshot(object[] groups) { Groups = groups; }
    /// <summary>The file's sections.</summary>
    public object[] Groups { get; private set; }
  }

  /// <summary>The snapshot's calls as they are stored, by their section and offset.</summary>
  public partial class PerformanceSnapshot
  {
    /// <summary>The unit of the times the file records.</summary>
    public string TimeResolution { get { return "ms"; } }

    /// <summary>The snapshot as its file holds it: its sections.</summary>
    public RawSnapshot RawSnapshot { get { return new RawSnapshot(mySections.Cast<object>().ToArray()); } }

    /// <summary>The ids of the functions section's functions.</summary>
    public IEnumerable<FunctionId> Functions { get { return myFunctions.Keys.OrderBy(id => id).Select(id => new FunctionId(id)); } }

    /// <summary>All storage nodes, section by section, each section in the order its lines are stored.</summary>
    private IEnumerable<CallTreeSectionNode> StorageNodes(ICallTreeNode<IMeasureNode> root)
    {
      return root.GetStorageNodes().Concat(root.Children.SelectMany(StorageNodes));
    }

    /// <summary>The call stored at the offset; null where no line is stored there.</summary>
    public CallTreeSectionNode LoadFunctionNode(CallTreeSectionOffset offset)
    {
      if (offset.Section < 0 || offset.Section >= Root.Children.Count) return null;
      return StorageNodes(Root.Children[(int) offset.Section]).FirstOrDefault(node => node.Offset.Offset == offset.Offset);
    }

    /// <summary>The calls of the function, under the given call or, without one, in all threads.</summary>
    public List<CallTreeSectionNode> LoadAllNodes(FunctionId id, CallTreeSectionNode under, IProgressIndicator progress)
    {
      return StorageNodes(under == null ? Root : under.Node).Where(node => node != under && node.FuId == id).ToList();
    }

    /// <summary>The number of calls of the function under the root (the root itself counted only if asked), or in all threads
    /// without a root.</summary>
    public int CalcNodesUnderTheRoot(ICallTreeNode<IMeasureNode> root, FunctionId id, bool includeRoot)
    {
      var count = Count(root ?? Root, id);
      return root != null && !includeRoot && root.FId() == id ? count - 1 : count;
    }

    public int CountNodesUnderAllRoots(FunctionId id)
    {
      return Count(Root, id);
    }

    private static int Count(ICallTreeNode<IMeasureNode> node, FunctionId id)
    {
      return (node.FId() == id ? 1 : 0) + node.Children.Sum(child => Count(child, id));
    }

    /// <summary>Checks the whole snapshot, function by function: writes how many calls each has, and each call whose function
    /// is not in the functions section.</summary>
    public void EnumerateAllFunctions(IProgressIndicator progress)
    {
      var nodes = StorageNodes(Root).Where(node => node.FuId != new FunctionId()).ToList();
      foreach (var function in myFunctions.OrderBy(f => f.Key))
        Console.WriteLine("{0} {1}: {2} calls", function.Key, function.Value.Signature, nodes.Count(node => node.FuId.Value == function.Key));
      var unknown = nodes.Where(node => !myFunctions.ContainsKey(node.FuId.Value)).ToList();
      foreach (var node in unknown)
        Console.WriteLine("{0}: function {1} is not in the functions section", node.Offset, node.FuId);
      Console.WriteLine("Checked {0} functions, {1} calls: {2}", myFunctions.Count, nodes.Count, unknown.Count == 0 ? "no faults" : unknown.Count + " faults");
    }
  }
}
