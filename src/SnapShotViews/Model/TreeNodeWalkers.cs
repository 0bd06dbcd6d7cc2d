using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.SnapShotViews.Model
{
  /// <summary>Walks the tree of a view: the focused node is the view's, the next and previous nodes are given by the walk.</summary>
  public sealed class TreeNodeWalker : ITreeNodeWalker
  {
    private readonly ISnapshotView myView;
    private readonly Func<AbstractTreeNode, AbstractTreeNode> myNext;
    private readonly Func<AbstractTreeNode, AbstractTreeNode> myPrevious;

    public TreeNodeWalker(ISnapshotView view, Func<AbstractTreeNode, AbstractTreeNode> next, Func<AbstractTreeNode, AbstractTreeNode> previous)
    {
      myView = view;
      myNext = next;
      myPrevious = previous;
    }

    public AbstractTreeNode FocusedNode
    {
      get { return myView.FocusedNode; }
      set { myView.FocusedNode = value; }
    }

    public AbstractTreeNode GetNextNode(AbstractTreeNode node) { return myNext(node); }
    public AbstractTreeNode GetPreviousNode(AbstractTreeNode node) { return myPrevious(node); }
  }

  /// <summary>The walks of a view's tree that the navigation commands take.</summary>
  public static class TreeNodeWalkers
  {
    /// <summary>A call hands its time on when one of its calls takes at least this share of it.</summary>
    private const double DelegatedShare = 0.9;

    /// <summary>The calls of the user's own code, in the order the tree lists them, expanded or not.</summary>
    public static ITreeNodeWalker MyCode(ISnapshotView view, Func<IMeasureNode, bool> isMyCode)
    {
      Func<AbstractTreeNode, bool> mine = node => isMyCode(node.Data.Data);
      return new TreeNodeWalker(view, node => Following(node).FirstOrDefault(mine), node => Preceding(node).FirstOrDefault(mine));
    }

    /// <summary>The important calls: those where the time spreads over several calls or stays in the call itself, not
    /// handed on to one call. The next one is found down the heaviest calls, the previous one up the callers.</summary>
    public static ITreeNodeWalker Important(ISnapshotView view)
    {
      return new TreeNodeWalker(view,
        node => Path(node, Heaviest).FirstOrDefault(IsImportant),
        node => Path(node, n => n.Parent).FirstOrDefault(IsImportant));
    }

    /// <summary>The calls under the same caller.</summary>
    public static ITreeNodeWalker Siblings(ISnapshotView view)
    {
      return new TreeNodeWalker(view, node => Sibling(node, 1), node => Sibling(node, -1));
    }

    /// <summary>The root of the subtree the node lies in: the top node under the view's root (a thread in the tree of all
    /// threads), and from there the view's root.</summary>
    public static ITreeNodeWalker SubtreeRoot(ISnapshotView view)
    {
      return new TreeNodeWalker(view, node => node.Parent == null ? null
        : node.Parent.Parent == null ? node.Parent : Path(node, n => n.Parent).First(n => n.Parent.Parent == null), node => null);
    }

    private static bool IsImportant(AbstractTreeNode node)
    {
      var time = node.Data.Data.TotalTime;
      return node.Data.Data.FunctionId.Value != 0 && !node.Children.Any(child => child.Data.Data.TotalTime >= time * DelegatedShare);
    }

    private static AbstractTreeNode Heaviest(AbstractTreeNode node)
    {
      return node.Children.OrderByDescending(child => child.Data.Data.TotalTime).FirstOrDefault();
    }

    private static IEnumerable<AbstractTreeNode> Path(AbstractTreeNode node, Func<AbstractTreeNode, AbstractTreeNode> step)
    {
      for (node = step(node); node != null; node = step(node)) yield return node;
    }

    private static AbstractTreeNode Sibling(AbstractTreeNode node, int offset)
    {
      if (node.Parent == null) return null;
      var index = node.Parent.Children.IndexOf(node) + offset;
      return index >= 0 && index < node.Parent.Children.Count ? node.Parent.Children[index] : null;
    }

    /// <summary>The nodes after the node, depth first.</summary>
    private static IEnumerable<AbstractTreeNode> Following(AbstractTreeNode node)
    {
      foreach (var descendant in Descendants(node)) yield return descendant;
      for (; node.Parent != null; node = node.Parent)
        foreach (var sibling in node.Parent.Children.Skip(node.Parent.Children.IndexOf(node) + 1))
          foreach (var next in new[] {sibling}.Concat(Descendants(sibling))) yield return next;
    }

    /// <summary>The nodes before the node, nearest first.</summary>
    private static IEnumerable<AbstractTreeNode> Preceding(AbstractTreeNode node)
    {
      for (; node.Parent != null; node = node.Parent)
      {
        foreach (var sibling in node.Parent.Children.Take(node.Parent.Children.IndexOf(node)).Reverse())
          foreach (var previous in LastFirst(sibling).Concat(new[] {sibling})) yield return previous;
        yield return node.Parent;
      }
    }

    private static IEnumerable<AbstractTreeNode> Descendants(AbstractTreeNode node)
    {
      return node.Children.SelectMany(child => new[] {child}.Concat(Descendants(child)));
    }

    private static IEnumerable<AbstractTreeNode> LastFirst(AbstractTreeNode node)
    {
      return node.Children.Reverse().SelectMany(child => LastFirst(child).Concat(new[] {child}));
    }
  }
}
