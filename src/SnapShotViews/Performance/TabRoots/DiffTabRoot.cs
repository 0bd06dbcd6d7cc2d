using System.Collections.Generic;
using System.Linq;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.SnapShotViews.Performance.TabRoots
{
  /// <summary>The comparison of two roots: the calls of both in one tree, matched by their names from the roots down.</summary>
  public class DiffTabRoot : ITabRoot
  {
    private DiffTabRoot(ITabRoot first, ITabRoot second)
    {
      First = first;
      Second = second;
      Name = first.ShortName + " vs " + second.ShortName;
      RootNode = new DiffNode(null, first.RootNode, second.RootNode);
    }

    public ITabRoot First { get; private set; }
    public ITabRoot Second { get; private set; }
    public string Name { get; private set; }
    public string ShortName { get { return Name; } }
    public ICallTreeNode<IMeasureNode> RootNode { get; private set; }

    /// <summary>The comparison; null, with the error, where a root has no calls.</summary>
    public static DiffTabRoot Create(ITabRoot first, ITabRoot second, out string error)
    {
      error = first.RootNode == null || second.RootNode == null ? "There are no calls to compare" : null;
      return error == null ? new DiffTabRoot(first, second) : null;
    }
  }

  /// <summary>A call in either root of a comparison, or both: its time and calls in each, and (as its measure) the second's
  /// less the first's. Its function id is none, since an id names a function of one snapshot only.</summary>
  public class DiffNode : ICallTreeNode<IMeasureNode>, IMeasureNode
  {
    private List<DiffNode> myChildren;

    public DiffNode(DiffNode parent, ICallTreeNode<IMeasureNode> first, ICallTreeNode<IMeasureNode> second)
    {
      Parent = parent;
      First = first;
      Second = second;
    }

    /// <summary>The call in the first root; null where it is only in the second.</summary>
    public ICallTreeNode<IMeasureNode> First { get; private set; }
    /// <summary>The call in the second root; null where it is only in the first.</summary>
    public ICallTreeNode<IMeasureNode> Second { get; private set; }

    public double FirstTime { get { return First == null ? 0 : First.Data.TotalTime; } }
    public double SecondTime { get { return Second == null ? 0 : Second.Data.TotalTime; } }
    public long FirstCalls { get { return First == null ? 0 : First.Data.Calls; } }
    public long SecondCalls { get { return Second == null ? 0 : Second.Data.Calls; } }

    public IMeasureNode Data { get { return this; } }
    public ICallTreeNode<IMeasureNode> Parent { get; private set; }
    public FunctionSignature Signature { get { return (First ?? Second).Signature; } }
    public FunctionId FunctionId { get { return new FunctionId(); } }
    public double TotalTime { get { return SecondTime - FirstTime; } }
    public long Calls { get { return SecondCalls - FirstCalls; } }

    /// <summary>The call's name; the roots' two names where they differ.</summary>
    public string Name
    {
      get
      {
        if (First == null) return Second.Data.Name;
        return Second == null || Second.Data.Name == First.Data.Name ? First.Data.Name : First.Data.Name + " / " + Second.Data.Name;
      }
    }

    /// <summary>The first's calls, each with the second's call of the same name (the n-th of a name with the n-th), then the
    /// second's calls left.</summary>
    public IEnumerable<ICallTreeNode<IMeasureNode>> Children
    {
      get
      {
        if (myChildren != null) return myChildren;
        var left = Second == null ? new List<ICallTreeNode<IMeasureNode>>() : Second.Children.ToList();
        myChildren = new List<DiffNode>();
        foreach (var call in First == null ? Enumerable.Empty<ICallTreeNode<IMeasureNode>>() : First.Children)
        {
          var match = left.FirstOrDefault(other => other.Data.Name == call.Data.Name);
          left.Remove(match);
          myChildren.Add(new DiffNode(this, call, match));
        }
        myChildren.AddRange(left.Select(call => new DiffNode(this, null, call)));
        return myChildren;
      }
    }
  }
}
