namespace JetBrains.dotTrace.SnapShotViews.Performance.PlainView
{
  /// <summary>The view of a snapshot's functions as a plain list, where the call-tree navigation does not apply.</summary>
  public abstract class PlainView : ISnapshotView
  {
    public abstract System.Windows.Forms.Control Control { get; }
    public abstract Model.AbstractTreeNode FocusedNode { get; set; }
    public abstract SnapShotApi.Nodes.ICallTreeNode<SnapShotApi.Nodes.IMeasureNode> Root { get; }
    public abstract void UpdateNode(Model.AbstractTreeNode node);
    public abstract void UpdateTree();
  }
}
