using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.TreeViews;
using JetBrains.dotTrace.TreeModelApi.TreeControl;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Folding
{
  /// <summary>The node that stands for the callees of a folded call: one node of no function, with their time and calls.</summary>
  public class ZeroFoldedNode : ICallTreeNode<IMeasureNode>, IMeasureNode
  {
    public ZeroFoldedNode(ICallTreeNode<IMeasureNode> folded)
    {
      Parent = folded;
      TotalTime = folded.Children.Sum(child => child.Data.TotalTime);
      Calls = folded.Children.Sum(CallsUnder);
      Name = "[Folded calls]";
    }

    private static long CallsUnder(ICallTreeNode<IMeasureNode> node) { return node.Data.Calls + node.Children.Sum(CallsUnder); }

    public IMeasureNode Data { get { return this; } }
    public ICallTreeNode<IMeasureNode> Parent { get; private set; }
    public IEnumerable<ICallTreeNode<IMeasureNode>> Children { get { return Enumerable.Empty<ICallTreeNode<IMeasureNode>>(); } }
    public FunctionSignature Signature { get { return null; } }
    public FunctionId FunctionId { get { return new FunctionId(); } }
    public string Name { get; private set; }
    public double TotalTime { get; private set; }
    public long Calls { get; private set; }
  }

  /// <summary>Calls of one function merged into one node: their times and calls summed, their callees (as the function
  /// given names them) merged by function.</summary>
  public class MergedNode : ICallTreeNode<IMeasureNode>, IMeasureNode
  {
    private readonly Func<ICallTreeNode<IMeasureNode>, IEnumerable<ICallTreeNode<IMeasureNode>>> myCalleesOf;
    private List<ICallTreeNode<IMeasureNode>> myChildren;

    public MergedNode(ICallTreeNode<IMeasureNode> parent, IList<ICallTreeNode<IMeasureNode>> calls, Func<ICallTreeNode<IMeasureNode>, IEnumerable<ICallTreeNode<IMeasureNode>>> calleesOf)
    {
      Parent = parent;
      MergedCalls = calls;
      myCalleesOf = calleesOf;
      TotalTime = calls.Sum(call => call.Data.TotalTime);
      Calls = calls.Sum(call => call.Data.Calls);
    }

    public IList<ICallTreeNode<IMeasureNode>> MergedCalls { get; private set; }
    public IMeasureNode Data { get { return this; } }
    public ICallTreeNode<IMeasureNode> Parent { get; private set; }
    public IEnumerable<ICallTreeNode<IMeasureNode>> Children { get { return myChildren ?? (myChildren = Merge(this, MergedCalls.SelectMany(myCalleesOf), myCalleesOf)); } }
    public FunctionSignature Signature { get { return MergedCalls[0].Signature; } }
    public FunctionId FunctionId { get { return MergedCalls[0].Data.FunctionId; } }
    public string Name { get { return MergedCalls[0].Data.Name; } }
    public double TotalTime { get; protected set; }
    public long Calls { get; protected set; }

    /// <summary>The calls merged by function, in the order their functions first come.</summary>
    public static List<ICallTreeNode<IMeasureNode>> Merge(ICallTreeNode<IMeasureNode> parent, IEnumerable<ICallTreeNode<IMeasureNode>> calls,
      Func<ICallTreeNode<IMeasureNode>, IEnumerable<ICallTreeNode<IMeasureNode>>> calleesOf)
    {
      return calls.GroupBy(call => call.FunctionKey())
        .Select(group => (ICallTreeNode<IMeasureNode>) new MergedNode(parent, group.ToList(), calleesOf)).ToList();
    }
  }

  /// <summary>The fold strategies of the views that fold recursion, by view.</summary>
  public static class FoldingRepository
  {
    private static readonly ConditionalWeakTable<object, IList<IFoldingStrategy>> ourStrategies = new ConditionalWeakTable<object, IList<IFoldingStrategy>>();

    public static void Register<T>(IView<T> view, params IFoldingStrategy[] strategies) { ourStrategies.Add(view, strategies); }

    /// <summary>The view's strategies that fold recursion; none for a view that has none.</summary>
    public static IList<IFoldingStrategy> Strategies<T>(IView<T> view)
    {
      IList<IFoldingStrategy> strategies;
      return ourStrategies.TryGetValue(view, out strategies) ? strategies : new IFoldingStrategy[0];
    }
  }

  /// <summary>Folds a call's subtree, or the recursion under it, in a view's tree structure.</summary>
  public abstract class FoldingStrategy : IFoldingStrategy
  {
    private readonly CalleeTreeStructureProvider myProvider;

    protected FoldingStrategy(string name, CalleeTreeStructureProvider provider, Action refresh)
    {
      Name = name;
      myProvider = provider;
      FoldingOnActor = new Actor(node => provider.Fold(node.Data, this), refresh);
      FoldingOffActor = new Actor(node => provider.Unfold(node.Data), refresh);
    }

    public string Name { get; private set; }
    public IFoldingActor FoldingOnActor { get; private set; }
    public IFoldingActor FoldingOffActor { get; private set; }

    public bool CanBeFolded(ICallTreeNode<IMeasureNode> node)
    {
      return node != null && node.Data.FunctionId.IsProcessable() && !myProvider.myFoldContentMap.ContainsKey(node) && CanFold(node);
    }

    public bool CanBeUnfolded(ICallTreeNode<IMeasureNode> node)
    {
      IFoldingStrategy strategy;
      return node != null && myProvider.myFoldContentMap.TryGetValue(node, out strategy) && strategy == this;
    }

    protected abstract bool CanFold(ICallTreeNode<IMeasureNode> node);

    /// <summary>What the folded call shows under it.</summary>
    public abstract List<ICallTreeNode<IMeasureNode>> FoldedChildren(ICallTreeNode<IMeasureNode> node);

    private sealed class Actor : IFoldingActor
    {
      private readonly Action<AbstractTreeNode> myTurn;
      private readonly Action myRefresh;

      public Actor(Action<AbstractTreeNode> turn, Action refresh)
      {
        myTurn = turn;
        myRefresh = refresh;
      }

      public void Turn(AbstractTreeNode node)
      {
        myTurn(node);
        myRefresh();
      }
    }
  }

  /// <summary>Shows a call's callees as one node, with their time.</summary>
  public class SubtreeFoldingStrategy : FoldingStrategy
  {
    public SubtreeFoldingStrategy(CalleeTreeStructureProvider provider, Action refresh) : base("Folding", provider, refresh) { }

    protected override bool CanFold(ICallTreeNode<IMeasureNode> node) { return node.Children.Any(); }

    public override List<ICallTreeNode<IMeasureNode>> FoldedChildren(ICallTreeNode<IMeasureNode> node)
    {
      return new List<ICallTreeNode<IMeasureNode>> {new ZeroFoldedNode(node)};
    }
  }

  /// <summary>Leaves out the recursive calls under a call of a function: each one's callees go to its caller, merged by
  /// function; the times are kept.</summary>
  public class RecursionFoldingStrategy : FoldingStrategy
  {
    public RecursionFoldingStrategy(CalleeTreeStructureProvider provider, Action refresh) : base("Recursion Folding", provider, refresh) { }

    protected override bool CanFold(ICallTreeNode<IMeasureNode> node) { return IsCalledUnder(node.Children, node.Data.FunctionId); }

    private static bool IsCalledUnder(IEnumerable<ICallTreeNode<IMeasureNode>> calls, FunctionId function)
    {
      return calls.Any(call => call.Data.FunctionId == function || IsCalledUnder(call.Children, function));
    }

    public override List<ICallTreeNode<IMeasureNode>> FoldedChildren(ICallTreeNode<IMeasureNode> node)
    {
      var function = node.Data.FunctionId;
      Func<ICallTreeNode<IMeasureNode>, IEnumerable<ICallTreeNode<IMeasureNode>>> calleesOf = null;
      calleesOf = call => call.Children.SelectMany(callee => callee.Data.FunctionId == function ? calleesOf(callee) : new[] {callee});
      return MergedNode.Merge(node, calleesOf(node), calleesOf);
    }
  }
}

namespace JetBrains.dotTrace.SnapShotViews.Performance.TreeViews
{
  using JetBrains.dotTrace.SnapShotViews.Performance.Folding;

  /// <summary>Turns a fold on or off on the node.</summary>
  public interface IFoldingActor
  {
    void Turn(AbstractTreeNode node);
  }

  /// <summary>A way of folding calls: whether a call can be folded by it, or unfolded, and the actors that do it.</summary>
  public interface IFoldingStrategy
  {
    string Name { get; }
    bool CanBeFolded(ICallTreeNode<IMeasureNode> node);
    bool CanBeUnfolded(ICallTreeNode<IMeasureNode> node);
    IFoldingActor FoldingOnActor { get; }
    IFoldingActor FoldingOffActor { get; }
  }

  /// <summary>A view whose calls can be folded.</summary>
  public interface IFoldStrategyContainer
  {
    IEnumerable<IFoldingStrategy> Strategies();
  }

  /// <summary>A view that shows its calls as the tree its structure provider gives.</summary>
  public abstract class SnapshotViewBase
  {
    public abstract ITreeStructureProvider TreeStructureProvider { get; }
  }

  /// <summary>The children a view shows under a node.</summary>
  public interface ITreeStructureProvider
  {
    IEnumerable<ICallTreeNode<IMeasureNode>> GetChildren(ICallTreeNode<IMeasureNode> node);
  }

  /// <summary>The callee tree with its folds: a folded call shows what its strategy shows under it.</summary>
  public class CalleeTreeStructureProvider : ITreeStructureProvider
  {
    /// <summary>The folded calls, and the strategy each is folded by.</summary>
    public readonly Dictionary<ICallTreeNode<IMeasureNode>, IFoldingStrategy> myFoldContentMap = new Dictionary<ICallTreeNode<IMeasureNode>, IFoldingStrategy>();
    private readonly Dictionary<ICallTreeNode<IMeasureNode>, List<ICallTreeNode<IMeasureNode>>> myFoldContent = new Dictionary<ICallTreeNode<IMeasureNode>, List<ICallTreeNode<IMeasureNode>>>();

    public IEnumerable<ICallTreeNode<IMeasureNode>> GetChildren(ICallTreeNode<IMeasureNode> node)
    {
      List<ICallTreeNode<IMeasureNode>> content;
      return myFoldContent.TryGetValue(node, out content) ? content : node.Children;
    }

    internal void Fold(ICallTreeNode<IMeasureNode> node, FoldingStrategy strategy)
    {
      myFoldContentMap[node] = strategy;
      myFoldContent[node] = strategy.FoldedChildren(node);
    }

    internal void Unfold(ICallTreeNode<IMeasureNode> node)
    {
      myFoldContentMap.Remove(node);
      myFoldContent.Remove(node);
    }
  }
}

namespace JetBrains.dotTrace.TreeModelApi.TreeControl
{
  /// <summary>A view of nodes of the type.</summary>
  public interface IView<out T>
  {
  }
}

namespace JetBrains.dotTrace.SnapShotApi.Nodes
{
  public static class CallerLogic
  {
    extension(ICallTreeNode<IMeasureNode> node)
    {
      /// <summary>Whether the node has a caller in its tree.</summary>
      public bool HasParents { get { return node.Parent != null; } }

      /// <summary>The node's callers in its tree: its parent.</summary>
      public IEnumerable<ICallTreeNode<IMeasureNode>> GetParents() { return new[] {node.Parent}; }
    }
  }
}
