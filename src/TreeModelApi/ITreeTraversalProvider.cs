namespace JetBrains.dotTrace.TreeModelApi
{
  /// <summary>A node of a tree view.</summary>
  public interface IAbstractTreeNode
  {
  }

  public delegate void AbstractTreeNodeAction(IAbstractTreeNode node);

  /// <summary>Walks a tree view's subtree: its root (the focused node), then each shown node under it, depth first.</summary>
  public interface ITreeTraversalProvider
  {
    IAbstractTreeNode Root { get; }
    void TraverseTree(AbstractTreeNodeAction action);
  }
}
