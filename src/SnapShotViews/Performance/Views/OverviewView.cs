using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Views
{
  /// <summary>The overview of a tab: the snapshot, how it was profiled, and the calls under the tab's root (the threads, in
  /// the first tab) with their times and shares. It has no focused node, so the call-tree commands do not apply.</summary>
  public class OverviewView : ISnapshotView
  {
    public OverviewView(PerformanceSnapshot snapshot, ICallTreeNode<IMeasureNode> root)
    {
      Root = root;
      var total = root.Data.TotalTime;
      var lines = new[] {"Snapshot: " + snapshot.PresentableName}
        .Concat(snapshot.Environment.Select(pair => pair.Key + ": " + pair.Value))
        .Concat(new[] {"", root.Data.Name + string.Format(CultureInfo.InvariantCulture, " - {0:0.###} ms", total)})
        .Concat(root.Children.Select(node => string.Format(CultureInfo.InvariantCulture, "  {0} - {1:0.###} ms - {2:0.00}%",
          node.Data.Name, node.Data.TotalTime, total > 0 ? node.Data.TotalTime * 100 / total : 0)));
      Control = new TextBox {Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Name = "Overview", Lines = lines.ToArray()};
    }

    public Control Control { get; private set; }
    public ICallTreeNode<IMeasureNode> Root { get; private set; }
    public AbstractTreeNode FocusedNode { get { return null; } set { } }
  }

  [SnapshotComponent]
  public class OverviewViewFactory : IViewFactory
  {
    private readonly PerformanceSnapshot mySnapshot;

    public OverviewViewFactory(PerformanceSnapshot snapshot)
    {
      mySnapshot = snapshot;
    }

    public ViewType Type { get { return ViewType.Overview; } }

    public ISnapshotView CreateView(Lifetime lifetime, ITabRoot root)
    {
      return new OverviewView(mySnapshot, root.RootNode);
    }
  }
}
