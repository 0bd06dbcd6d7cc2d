using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.Folding;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView.DiffView;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.SnapShotViews.Performance.PlainView
{
  /// <summary>The view of the functions called under a tab's root as a plain list, where the call-tree navigation does not
  /// apply: each function with its own time, its time and its calls, the list by own time; under a function, its callees
  /// merged by function. The list can be grouped by class, namespace or assembly. Where a function's callees are collapsed,
  /// the calls under its calls count as its own time and are left out of the list.</summary>
  public class PlainView : ISnapshotView
  {
    private readonly TreeView myTree = new TreeView {Dock = DockStyle.Fill, HideSelection = false, Name = "PlainList"};
    private readonly HashSet<object> myCollapsed = new HashSet<object>();
    private AbstractTreeNode myRoot;

    public PlainView(ICallTreeNode<IMeasureNode> root)
    {
      Root = root;
      Groupper = new PlainViewGroupper(this);
      myTree.BeforeExpand += (sender, args) => Fill(args.Node);
      UpdateTree();
    }

    public ICallTreeNode<IMeasureNode> Root { get; private set; }
    public Control Control { get { return myTree; } }
    public PlainViewGroupper Groupper { get; private set; }
    public bool IsGrouppedByClass { get { return Groupper.Grouping == PlainViewGroupper.Key.Class; } }
    public bool IsGrouppedByNamespace { get { return Groupper.Grouping == PlainViewGroupper.Key.Namespace; } }
    public bool IsGrouppedByAssembly { get { return Groupper.Grouping == PlainViewGroupper.Key.Assembly; } }

    /// <summary>The entries of the list: the groups, or the functions where the list is not grouped.</summary>
    public IList<AbstractTreeNode> Entries { get { return myRoot.Children; } }

    public AbstractTreeNode FocusedNode
    {
      get { return myTree.SelectedNode == null ? null : (AbstractTreeNode) myTree.SelectedNode.Tag; }
      set
      {
        var item = value == null || value.Parent == null ? null : ItemOf(value);
        myTree.SelectedNode = item;
        if (item != null) item.EnsureVisible();
      }
    }

    public bool IsCollapsedNode(ICallTreeNode<IMeasureNode> node) { return myCollapsed.Contains(node.FunctionKey()); }

    /// <summary>Collapses the callees of the node's function, wherever it is called.</summary>
    public void CollapseNodeData(ICallTreeNode<IMeasureNode> node)
    {
      myCollapsed.Add(node.FunctionKey());
      UpdateTree();
    }

    public void UnCollapseNodeData(ICallTreeNode<IMeasureNode> node)
    {
      myCollapsed.Remove(node.FunctionKey());
      UpdateTree();
    }

    public void UpdateNode(AbstractTreeNode node) { ItemOf(node).Text = Format(node.Data); }

    /// <summary>Builds the list anew, the focus kept on the entry of the function (or group) it was on.</summary>
    public void UpdateTree()
    {
      var focused = FocusedNode;
      myRoot = new AbstractTreeNode(null, BuildList());
      myTree.Nodes.Clear();
      foreach (var entry in myRoot.Children) myTree.Nodes.Add(CreateItem(entry));
      if (focused != null)
        FocusedNode = Flatten(myRoot.Children).FirstOrDefault(node => node.Data.Data.Name == focused.Data.Data.Name && node.Data.GetType() == focused.Data.GetType());
    }

    private static IEnumerable<AbstractTreeNode> Flatten(IEnumerable<AbstractTreeNode> entries)
    {
      return entries.SelectMany(entry => entry.Data is GroupNode ? entry.Children : new List<AbstractTreeNode> {entry}).Concat(entries);
    }

    private PlainListNode BuildList()
    {
      var functions = new Dictionary<object, FunctionEntry>();
      Collect(Root, new HashSet<object>(), functions);
      var list = new PlainListNode(null, Root.Data.Name);
      var groups = new Dictionary<string, GroupNode>();
      foreach (var function in functions.Values.OrderByDescending(f => f.OwnTime).ThenBy(f => f.Calls[0].Data.Name))
      {
        var key = Groupper.KeyOf(function.Calls[0].Signature);
        PlainListNode parent = list;
        if (key != null)
        {
          GroupNode group;
          if (!groups.TryGetValue(key, out group)) list.Members.Add(groups[key] = group = new GroupNode(list, key));
          parent = group;
        }
        parent.Members.Add(new FunctionNode(parent, function, CalleesOf));
      }
      foreach (var group in groups.Values)
      {
        group.TotalTime = group.Members.Sum(member => ((FunctionNode) member).OwnTime);
        group.Calls = group.Members.Sum(member => member.Data.Calls);
      }
      var ordered = list.Members.OrderByDescending(member => groups.Count == 0 ? 0 : member.Data.TotalTime).ToList();
      list.Members.Clear();
      list.Members.AddRange(ordered);
      return list;
    }

    private IEnumerable<ICallTreeNode<IMeasureNode>> CalleesOf(ICallTreeNode<IMeasureNode> call)
    {
      return IsCollapsedNode(call) ? Enumerable.Empty<ICallTreeNode<IMeasureNode>>() : call.Children;
    }

    /// <summary>Adds the call and those under it to their functions' entries: a function's time is that of its outermost
    /// calls (<paramref name="callers"/> are the functions the call lies within). A comparison's two roots of different
    /// names are added each on its own, the first's less.</summary>
    private void Collect(ICallTreeNode<IMeasureNode> call, HashSet<object> callers, Dictionary<object, FunctionEntry> functions)
    {
      var pair = call as DiffNode;
      if (pair != null && pair.First != null && pair.Second != null && pair.First.Data.Name != pair.Second.Data.Name)
      {
        Collect(new DiffNode(null, pair.First, null), callers, functions);
        Collect(new DiffNode(null, null, pair.Second), callers, functions);
        return;
      }
      var id = call.FunctionKey();
      var callees = CalleesOf(call).ToList();
      var outermost = id != null && callers.Add(id);
      if (id != null)
      {
        FunctionEntry entry;
        if (!functions.TryGetValue(id, out entry)) functions[id] = entry = new FunctionEntry();
        entry.OwnTime += call.Data.TotalTime - callees.Sum(callee => callee.Data.TotalTime);
        entry.CallCount += call.Data.Calls;
        if (outermost) entry.Calls.Add(call);
      }
      foreach (var callee in callees) Collect(callee, callers, functions);
      if (outermost) callers.Remove(id);
    }

    private TreeNode ItemOf(AbstractTreeNode node)
    {
      var items = node.Parent.Parent == null ? myTree.Nodes : Fill(ItemOf(node.Parent)).Nodes;
      return items[node.Parent.Children.IndexOf(node)];
    }

    private TreeNode Fill(TreeNode item)
    {
      if (item.Nodes.Count == 1 && item.Nodes[0].Tag == null)
      {
        item.Nodes.Clear();
        item.Nodes.AddRange(((AbstractTreeNode) item.Tag).Children.Select(CreateItem).ToArray());
      }
      return item;
    }

    private TreeNode CreateItem(AbstractTreeNode node)
    {
      var item = new TreeNode(Format(node.Data)) {Tag = node};
      if (!node.IsLeaf) item.Nodes.Add(new TreeNode());
      return item;
    }

    private static string Format(ICallTreeNode<IMeasureNode> node)
    {
      var measure = node.Data;
      var function = node as FunctionNode;
      var own = function != null ? function.OwnTime : node is GroupNode ? measure.TotalTime : (double?) null;
      return string.Format(CultureInfo.InvariantCulture, "{0}{1} - {2:0.###} ms - {3} call{4}", measure.Name,
        own == null ? "" : string.Format(CultureInfo.InvariantCulture, " - own {0:0.###} ms", own), measure.TotalTime, measure.Calls, measure.Calls == 1 ? "" : "s");
    }
  }

  /// <summary>What the list holds of one function: its own time, its calls and its outermost calls.</summary>
  internal sealed class FunctionEntry
  {
    public readonly List<ICallTreeNode<IMeasureNode>> Calls = new List<ICallTreeNode<IMeasureNode>>();
    public double OwnTime;
    public long CallCount;
  }

  /// <summary>Groups the plain list by the functions' class, namespace or assembly, or not at all.</summary>
  public class PlainViewGroupper
  {
    public enum Key { None, Class, Namespace, Assembly }

    private readonly PlainView myView;

    public PlainViewGroupper(PlainView view) { myView = view; }

    public Key Grouping { get; private set; }

    public void GroupByClass() { GroupBy(Key.Class); }
    public void GroupByNamespace() { GroupBy(Key.Namespace); }
    public void GroupByAssembly() { GroupBy(Key.Assembly); }
    public void ClearGrouping() { GroupBy(Key.None); }

    private void GroupBy(Key key)
    {
      Grouping = key;
      myView.UpdateTree();
    }

    /// <summary>The group of the function; null where the list is not grouped.</summary>
    internal string KeyOf(FunctionSignature signature)
    {
      switch (Grouping)
      {
        case Key.Class: return signature.ClassSignature.ToString();
        case Key.Namespace: return signature.ClassSignature.ClassSignature.ToString();
        case Key.Assembly: return signature.ModulePath == null ? "" : signature.ModulePath.NameWithoutExtension;
        default: return null;
      }
    }
  }

  /// <summary>A node of the plain list that holds others: the list itself, a group.</summary>
  public class PlainListNode : ICallTreeNode<IMeasureNode>, IMeasureNode
  {
    public PlainListNode(ICallTreeNode<IMeasureNode> parent, string name)
    {
      Parent = parent;
      Name = name;
      Members = new List<ICallTreeNode<IMeasureNode>>();
    }

    public List<ICallTreeNode<IMeasureNode>> Members { get; private set; }
    public IMeasureNode Data { get { return this; } }
    public ICallTreeNode<IMeasureNode> Parent { get; private set; }
    public IEnumerable<ICallTreeNode<IMeasureNode>> Children { get { return Members; } }
    public FunctionSignature Signature { get { return null; } }
    public FunctionId FunctionId { get { return new FunctionId(); } }
    public string Name { get; private set; }
    public double TotalTime { get; set; }
    public long Calls { get; set; }
  }

  /// <summary>A group of the list: the functions of a class, a namespace or an assembly; its time is their own times'.</summary>
  public class GroupNode : PlainListNode
  {
    public GroupNode(ICallTreeNode<IMeasureNode> parent, string name) : base(parent, name) { }
  }

  /// <summary>A function of the list: its outermost calls merged, its own time and all its calls.</summary>
  public class FunctionNode : MergedNode
  {
    internal FunctionNode(ICallTreeNode<IMeasureNode> parent, FunctionEntry entry, Func<ICallTreeNode<IMeasureNode>, IEnumerable<ICallTreeNode<IMeasureNode>>> calleesOf)
      : base(parent, entry.Calls, calleesOf)
    {
      OwnTime = entry.OwnTime;
      Calls = entry.CallCount;
    }

    public double OwnTime { get; private set; }
  }

  [SnapshotComponent]
  public class PlainViewFactory : PerformanceTab.IViewFactory
  {
    public ViewType Type { get { return ViewType.PlainList; } }

    public ISnapshotView CreateView(Lifetime lifetime, ITabRoot root) { return root is DiffTabRoot ? new DiffPlainView(root.RootNode) : new PlainView(root.RootNode); }
  }
}
