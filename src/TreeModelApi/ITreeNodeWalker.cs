using JetBrains.dotTrace.SnapShotViews.Model;

namespace JetBrains.dotTrace.TreeModelApi
{
  /// <summary>Moves the focus of a tree view from node to node in an order of its own.</summary>
  public interface ITreeNodeWalker
  {
    AbstractTreeNode FocusedNode { get; set; }
    /// <summary>The node after the given one; null where there is none.</summary>
    AbstractTreeNode GetNextNode(AbstractTreeNode node);
    /// <summary>The node before the given one; null where there is none.</summary>
    AbstractTreeNode GetPreviousNode(AbstractTreeNode node);
  }
}
