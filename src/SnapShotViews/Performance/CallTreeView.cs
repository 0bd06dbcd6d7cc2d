using System.Globalization;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;

namespace JetBrains.dotTrace.SnapShotViews.Performance
{
  /// <summary>A view of a snapshot in a tab.</summary>
  public interface ISnapshotView : IRootNodeProvider
  {
    Control Control { get; }
    AbstractTreeNode FocusedNode { get; set; }
  }

  public static class PerformanceDataConstants
  {
    public static readonly DataConstant<ISnapshotView> SnapshotView = new DataConstant<ISnapshotView>("SnapshotView");
  }

  /// <summary>The call tree under a root: each node shows its share of the root's time, its function, its time and its calls.</summary>
  public class CallTreeView : ISnapshotView
  {
    private readonly TreeView myTree = new TreeView {Dock = DockStyle.Fill, HideSelection = false, Name = "CallTree"};
    private readonly AbstractTreeNode myRoot;

    public CallTreeView(ICallTreeNode<IMeasureNode> root)
    {
      Root = root;
      myRoot = new AbstractTreeNode(null, root);
      myTree.BeforeExpand += (sender, args) => Fill(args.Node);
      myTree.Nodes.Add(CreateItem(myRoot));
      myTree.Nodes[0].Expand();
      myTree.SelectedNode = myTree.Nodes[0];
    }

    public ICallTreeNode<IMeasureNode> Root { get; private set; }
    public Control Control { get { return myTree; } }

    public AbstractTreeNode FocusedNode
    {
      get { return myTree.SelectedNode == null ? null : (AbstractTreeNode) myTree.SelectedNode.Tag; }
      set
      {
        var item = FindItem(value);
        myTree.SelectedNode = item;
        item.EnsureVisible();
      }
    }

    private TreeNode FindItem(AbstractTreeNode node)
    {
      if (node.Parent == null) return myTree.Nodes[0];
      var parent = FindItem(node.Parent);
      Fill(parent);
      return parent.Nodes[node.Parent.Children.IndexOf(node)];
    }

    private void Fill(TreeNode item)
    {
      if (item.Nodes.Count == 1 && item.Nodes[0].Tag == null)
      {
        item.Nodes.Clear();
        foreach (var child in ((AbstractTreeNode) item.Tag).Children)
          item.Nodes.Add(CreateItem(child));
      }
    }

    private TreeNode CreateItem(AbstractTreeNode node)
    {
      var item = new TreeNode(Format(node.Data.Data)) {Tag = node};
      if (!node.IsLeaf) item.Nodes.Add(new TreeNode());
      return item;
    }

    private string Format(IMeasureNode measure)
    {
      var total = Root.Data.TotalTime;
      var percent = total > 0 ? measure.TotalTime * 100 / total : 0;
      return string.Format(CultureInfo.InvariantCulture, "{0:0.00}% {1} - {2:0.###} ms - {3} call{4}", percent, measure.Name, measure.TotalTime, measure.Calls, measure.Calls == 1 ? "" : "s");
    }
  }
}
