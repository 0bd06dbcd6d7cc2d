using System.Collections.Generic;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;

namespace JetBrains.dotTrace.SnapShotApi.Nodes
{
  public interface ICallTreeNode<out T>
  {
    T Data { get; }
    ICallTreeNode<T> Parent { get; }
    IEnumerable<ICallTreeNode<T>> Children { get; }
    /// <summary>The function's signature; null for a thread or the all-threads root.</summary>
    FunctionSignature Signature { get; }
  }

  /// <summary>A node whose children are listed on demand.</summary>
  public interface IHierarchyNode<out T>
  {
    IEnumerable<ICallTreeNode<T>> GetChildren();
  }

  /// <summary>What was measured for one call-tree node: the function (none for a thread or the all-threads root), its time and calls.</summary>
  public interface IMeasureNode
  {
    FunctionId FunctionId { get; }
    string Name { get; }
    double TotalTime { get; }
    long Calls { get; }
  }

  /// <summary>A node of a snapshot's call tree.</summary>
  public class CallTreeNode : PerformanceTreeNodeBase, ICallTreeNode<IMeasureNode>, IMeasureNode, IHierarchyNode<IMeasureNode>
  {
    private readonly List<CallTreeNode> myChildren = new List<CallTreeNode>();

    public CallTreeNode(CallTreeNode parent, FunctionId functionId, string name, double totalTime, long calls)
    {
      Parent = parent;
      FunctionId = functionId;
      Name = name;
      TotalTime = totalTime;
      Calls = calls;
      if (parent != null) parent.myChildren.Add(this);
    }

    public IMeasureNode Data { get { return this; } }
    public CallTreeNode Parent { get; private set; }
    ICallTreeNode<IMeasureNode> ICallTreeNode<IMeasureNode>.Parent { get { return Parent; } }
    public IList<CallTreeNode> Children { get { return myChildren; } }
    IEnumerable<ICallTreeNode<IMeasureNode>> ICallTreeNode<IMeasureNode>.Children { get { return myChildren; } }
    public IEnumerable<ICallTreeNode<IMeasureNode>> GetChildren() { return myChildren; }

    public FunctionId FunctionId { get; private set; }
    public string Name { get; private set; }
    public double TotalTime { get; internal set; }
    public long Calls { get; private set; }
    /// <summary>The function of the call in the snapshot's function table; null for a thread, the all-threads root or an unknown id.</summary>
    public FunctionInfo Function { get; internal set; }
    public FunctionSignature Signature { get { return FunctionId.IsSynthetic() ? null : new FunctionSignature(Name, Function == null ? null : Function.ModulePath); } }
  }
}
