using JetBrains.dotTrace.SnapShotApi.Nodes;

namespace JetBrains.dotTrace.SnapShotViews.Performance.PlainView.DiffView
{
  /// <summary>The plain list of a comparison's tab: the functions called under the tab's root, grouped and collapsed as in
  /// <see cref="PlainView"/>.</summary>
  public class DiffPlainView : PlainView
  {
    public DiffPlainView(ICallTreeNode<IMeasureNode> root) : base(root) { }
  }
}
