/*
 * Shows a snapshot's call tree in a WinForms TreeView and lets commands read and move its focus.
 * CallTreeView wraps the root in an AbstractTreeNode whose children come from its
 * CalleeTreeStructureProvider, so folds are shown, and are passed through a filter built from the
 * 0% switch and the filtered function. Show rebuilds that wrapper whenever either setting or a
 * fold changes, keeping the focus where it can. Tree items are created lazily: an item with
 * children first gets one empty placeholder item, which is replaced by the real children when the
 * item is expanded or when FindItem walks through it. CallTreeViewFactory creates each view with
 * the filter settings of the snapshot's filters manager.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;

namespace JetBrains.dotTrace.SnapShotViews.Performance
{
  /// <summary>A view of a snapshot in a tab.</summary>
  public interface ISnapshotView : IRootNodeProvider, TreeModelApi.TreeControl.IView<ICallTreeNode<IMeasureNode>>
  {
    Control Control { get; }
    AbstractTreeNode FocusedNode { get; set; }
    /// <summary>Shows the node anew.</summary>
    void UpdateNode(AbstractTreeNode node);
    /// <summary>Builds the tree anew.</summary>
    void UpdateTree();
  }

  public static class PerformanceDataConstants
  {
    /// <summary>
    /// Keys under which a data context gives the active view, its fold strategies and its rich-text
    /// node presenter.
    /// </summary>
    public static readonly DataConstant<ISnapshotView> SnapshotView = new DataConstant<ISnapshotView>("SnapshotView");
    public static readonly DataConstant<TreeViews.IFoldStrategyContainer> FoldStrategyContainer = new DataConstant<TreeViews.IFoldStrategyContainer>("FoldStrategyContainer");
    public static readonly DataConstant<IRichTextNodePresenter<ICallTreeNode<IMeasureNode>>> RichTextPresenter = new DataConstant<IRichTextNodePresenter<ICallTreeNode<IMeasureNode>>>("RichTextPresenter");
  }

  /// <summary>The call tree under a root: each node shows its share of the root's time, its function, its time and its calls.
  /// While the 0% filter is on, the calls that took no time are left out.</summary>
  public class CallTreeView : TreeViews.CallTreeViewBase, ISnapshotView, SnapShotApi.Persistence.IState, TreeViews.IFoldStrategyContainer
  {
    /// <summary>
    /// Shared with both folding strategies, which record their folds here; GetChildren then gives
    /// the folded content in place of a call's real callees.
    /// </summary>
    private readonly TreeViews.CalleeTreeStructureProvider myStructure = new TreeViews.CalleeTreeStructureProvider();
    private readonly TreeViews.IFoldingStrategy[] myStrategies;
    /// <summary>
    /// HideSelection is false so that the focused call stays marked while another control has the
    /// keyboard focus.
    /// </summary>
    private readonly TreeView myTree = new TreeView {Dock = DockStyle.Fill, HideSelection = false, Name = "CallTree"};
    private readonly IProperty<bool> myFilterZeroPercent;
    private AbstractTreeNode myRoot;
    private readonly IProperty<SnapShotApi.Performance.FunctionId> myFilteredFunction;

    /// <summary>While <paramref name="filteredFunction"/> names a function, its calls are left out too.</summary>
    public CallTreeView(Lifetime lifetime, ICallTreeNode<IMeasureNode> root, IProperty<bool> filterZeroPercent, IProperty<SnapShotApi.Performance.FunctionId> filteredFunction = null)
    {
      Root = root;
      // Both strategies rebuild the tree through UpdateTree after each fold or unfold, so a fold
      // is seen at once.
      myStrategies = new TreeViews.IFoldingStrategy[] {new Folding.SubtreeFoldingStrategy(myStructure, UpdateTree), new Folding.RecursionFoldingStrategy(myStructure, UpdateTree)};
      // Only the recursion strategy is registered, so FoldingRepository gives that one strategy
      // for this view.
      Folding.FoldingRepository.Register(this, myStrategies[1]);
      myFilterZeroPercent = filterZeroPercent;
      myFilteredFunction = filteredFunction;
      // A change of the filtered function rebuilds the tree; the subscription ends with the
      // lifetime.
      if (filteredFunction != null) filteredFunction.Change.Advise(lifetime, args => UpdateTree());
      // Expanding an item replaces its placeholder with the real child items.
      myTree.BeforeExpand += (sender, args) => Fill(args.Node);
      // The first build uses the current 0% setting, and every later change of that setting
      // rebuilds the tree with the new value.
      Show(filterZeroPercent.Value);
      filterZeroPercent.Change.Advise(lifetime, args => Show(args.New));
    }

    public ICallTreeNode<IMeasureNode> Root { get; private set; }
    public Control Control { get { return myTree; } }
    public override TreeViews.ITreeStructureProvider TreeStructureProvider { get { return myStructure; } }
    public IEnumerable<TreeViews.IFoldingStrategy> Strategies() { return myStrategies; }

    public AbstractTreeNode FocusedNode
    {
      // Each item's Tag holds the AbstractTreeNode it shows; having no selection gives null.
      get { return myTree.SelectedNode == null ? null : (AbstractTreeNode) myTree.SelectedNode.Tag; }
      set
      {
        // FindItem fills every item on the way down, so the node gets an item even inside a branch
        // that was never expanded; EnsureVisible then expands and scrolls to it.
        var item = FindItem(value);
        myTree.SelectedNode = item;
        item.EnsureVisible();
      }
    }

    /// <summary>
    /// Only the text is rewritten; the item's children stay as they were.
    /// </summary>
    public void UpdateNode(AbstractTreeNode node) { FindItem(node).Text = Format(node.Data.Data); }

    /// <summary>Shows the nodes anew, after what they show changed.</summary>
    public void UpdateTree() { Show(myFilterZeroPercent.Value); }

    /// <summary>Builds the tree anew, the focus kept on the node it was on, or on its nearest shown caller.</summary>
    private void Show(bool filterZeroPercent)
    {
      // Read before the rebuild, because clearing the items drops the selection.
      var focused = FocusedNode;
      // A value of 0 means no function is filtered out.
      var filtered = myFilteredFunction == null ? 0 : myFilteredFunction.Value.Value;
      // The predicate hides a call of the filtered function and, while the 0% filter is on, a call
      // whose total time is 0. For example, with the 0% filter on and no function filtered, a
      // child with 0 ms is left out while a child with 0.5 ms stays. With both settings off, no
      // predicate is passed.
      myRoot = new AbstractTreeNode(null, Root, filterZeroPercent || filtered != 0
        ? node => (!filterZeroPercent || node.Data.TotalTime > 0) && (filtered == 0 || node.Data.FunctionId.Value != filtered) : (System.Func<ICallTreeNode<IMeasureNode>, bool>) null, myStructure.GetChildren);
      myTree.Nodes.Clear();
      myTree.Nodes.Add(CreateItem(myRoot));
      myTree.Nodes[0].Expand();
      // The old focused node belongs to the discarded tree, so its data is found again in the new
      // one.
      FocusedNode = focused == null ? myRoot : Find(focused.Data);
    }

    private AbstractTreeNode Find(ICallTreeNode<IMeasureNode> data)
    {
      var path = new List<ICallTreeNode<IMeasureNode>>();
      // Builds the chain of data nodes from just below Root down to the target. For Root → A → B,
      // the path is [A, B].
      for (; data != null && data != Root; data = data.Parent) path.Insert(0, data);
      var node = myRoot;
      foreach (var step in path)
      {
        var child = node.Children.FirstOrDefault(c => c.Data == step);
        // When a step is filtered or folded away, the walk stops there, and the deepest shown
        // caller gets the focus.
        if (child == null) break;
        node = child;
      }
      return node;
    }

    private TreeNode FindItem(AbstractTreeNode node)
    {
      // The root node always maps to the one top-level item.
      if (node.Parent == null) return myTree.Nodes[0];
      var parent = FindItem(node.Parent);
      // The parent is filled before indexing, so a placeholder is never taken for the child. Items
      // are added in the order of Children, so the child's index in Children is also its item's
      // index.
      Fill(parent);
      return parent.Nodes[node.Parent.Children.IndexOf(node)];
    }

    private void Fill(TreeNode item)
    {
      // The placeholder is the only item with no Tag; an item that is already filled is left
      // unchanged.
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
      // The empty child gives a non-leaf item its expand sign until Fill replaces it.
      if (!node.IsLeaf) item.Nodes.Add(new TreeNode());
      return item;
    }

    internal string Format(IMeasureNode measure)
    {
      var total = Root.Data.TotalTime;
      // The percentage is the node's share of the view root's total time. For example, 50 ms under
      // a root of 200 ms gives 25.00%; a root with no time gives 0 rather than a division by zero.
      var percent = total > 0 ? measure.TotalTime * 100 / total : 0;
      // Builds a line such as "25.00% Foo - 50 ms - 3 calls"; the "s" is dropped only for exactly
      // one call.
      return string.Format(CultureInfo.InvariantCulture, "{0:0.00}% {1} - {2:0.###} ms - {3} call{4}", percent, measure.Name, measure.TotalTime, measure.Calls, measure.Calls == 1 ? "" : "s");
    }
  }
}

namespace JetBrains.dotTrace.SnapShotViews.Performance
{
  [SnapshotComponent]
  public class CallTreeViewFactory : PerformanceTab.IViewFactory
  {
    private readonly SnapShotApi.IFiltersManager myFilters;

    public CallTreeViewFactory(SnapShotApi.IFiltersManager filters)
    {
      myFilters = filters;
    }

    public ViewType Type { get { return ViewType.CallTree; } }

    public ISnapshotView CreateView(Lifetime lifetime, ViewingServices.ITabRoot root)
    {
      // Every view created here is passed the filters manager's own property objects, so a change
      // to a setting reaches all of these views.
      return new CallTreeView(lifetime, root.RootNode, myFilters.FilterZeroPercent, myFilters.FilteredFunction);
    }
  }
}

namespace JetBrains.dotTrace.SnapShotViews.Performance.TreeViews
{
  /// <summary>A view that shows calls as a tree, which the 0% filter applies to.</summary>
  public abstract class CallTreeViewBase : SnapshotViewBase
  {
  }
}
