using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.UI.Controls.BaseItemControls;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Find
{
  /// <summary>Finds where a view's tree shows a stored call: the view's nodes on the path from the view's root to it.</summary>
  public class CalleeViewTreeNodeFinder : ITreeNodeFinder
  {
    private readonly ISnapshotView myView;

    public CalleeViewTreeNodeFinder(ISnapshotView view) { myView = view; }

    /// <summary>The view nodes that show the call last looked for.</summary>
    public IList<AbstractTreeNode> Paths { get; private set; }

    public void FindPaths(CallTreeSectionNode node)
    {
      Paths = new List<AbstractTreeNode>();
      var top = myView.FocusedNode;
      while (top != null && top.Parent != null) top = top.Parent;
      var path = new List<ICallTreeNode<IMeasureNode>>();
      for (ICallTreeNode<IMeasureNode> step = node.Node; step != null; step = step.Parent) path.Insert(0, step);
      var start = top == null ? -1 : path.IndexOf(top.Data);
      if (start < 0) return;
      foreach (var step in path.Skip(start + 1))
      {
        top = top.Children.FirstOrDefault(child => child.Data == step);
        if (top == null) return;
      }
      Paths.Add(top);
    }
  }

  /// <summary>Answers the finder and the navigator of the active view.</summary>
  [ShellComponent]
  public class FindDataRules
  {
    public FindDataRules(Lifetime lifetime, DataContexts dataContexts)
    {
      dataContexts.RegisterDataRule(lifetime, "FindBySigProvider", UIModelDataConstants.FindBySigProvider, dc => View(dc) == null ? null : new CalleeViewTreeNodeFinder(View(dc)));
      dataContexts.RegisterDataRule(lifetime, "NavigatorController", UIModelDataConstants.NavigatorController, dc => View(dc) == null ? null : new NavigatorController(View(dc)));
    }

    private static ISnapshotView View(IDataContext context) { return context.GetData(PerformanceDataConstants.SnapshotView); }
  }

  /// <summary>Focuses the first view node the finder found; says so where it found none.</summary>
  public class NavigatorController : INavigatorController
  {
    private readonly ISnapshotView myView;

    public NavigatorController(ISnapshotView view) { myView = view; }

    public void Navigate(object signature, ITreeNodeFinder finder)
    {
      var paths = ((CalleeViewTreeNodeFinder) finder).Paths;
      if (paths.Count == 0) MessageBox.ShowInfo("The view does not show this call of " + signature + ".", "Not found");
      else myView.FocusedNode = paths[0];
    }
  }
}
