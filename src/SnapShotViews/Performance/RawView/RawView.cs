/*
 * Lays out a comparison's tree as one flat details list, a row per node in depth-first pre-order,
 * with indentation showing depth. Each row carries the time in each compared root and their
 * difference. The factory casts its tab root to DiffTabRoot before building the view.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.SnapShotViews.Performance.RawView
{
  /// <summary>The differences of a comparison: every call in one list, indented under its caller, with its time in the first
  /// root, in the second (blank where the call is not in that root), and the difference (the second's less the first's).</summary>
  public class RawView : ISnapshotView
  {
    private readonly ListView myList = new ListView {Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false,
      MultiSelect = false, Name = "RawView"};

    public RawView(DiffTabRoot root)
    {
      Root = root.RootNode;
      myList.Columns.Add("Call", 280);
      // The two time columns are headed with the compared roots' short names.
      myList.Columns.Add(root.First.ShortName + ", ms", 110, HorizontalAlignment.Right);
      myList.Columns.Add(root.Second.ShortName + ", ms", 110, HorizontalAlignment.Right);
      myList.Columns.Add("Difference, ms", 110, HorizontalAlignment.Right);
      UpdateTree();
    }

    public Control Control { get { return myList; } }
    public ICallTreeNode<IMeasureNode> Root { get; private set; }

    public AbstractTreeNode FocusedNode
    {
      get { return myList.SelectedItems.Count == 0 ? null : (AbstractTreeNode) myList.SelectedItems[0].Tag; }
      set
      {
        // Picks the first row whose node wraps the same data object as the given node.
        var item = myList.Items.Cast<ListViewItem>().First(i => ((AbstractTreeNode) i.Tag).Data == value.Data);
        item.Selected = item.Focused = true;
        item.EnsureVisible();
      }
    }

    /// <summary>A call's figures do not change.</summary>
    public void UpdateNode(AbstractTreeNode node) { }

    public void UpdateTree()
    {
      // BeginUpdate and EndUpdate hold off redrawing while the rows are rebuilt.
      myList.BeginUpdate();
      myList.Items.Clear();
      // The root sits at depth 0, and each level adds two spaces, so a call at depth 3 is prefixed
      // by six spaces.
      Add(new AbstractTreeNode(null, Root), 0);
      myList.EndUpdate();
      // The root row is always added first, so row 0 exists and the selection lands on the root.
      myList.Items[0].Selected = myList.Items[0].Focused = true;
    }

    private void Add(AbstractTreeNode node, int depth)
    {
      var call = (DiffNode) node.Data;
      // A side missing from the comparison leaves its cell blank. The difference cell formats
      // TotalTime with an explicit sign: 1.5 shows as "+1.5", -0.25 as "-0.25" and 0 as "0".
      myList.Items.Add(new ListViewItem(new[]
      {
        new string(' ', depth * 2) + call.Name, call.First == null ? "" : Format("{0:0.###}", call.FirstTime),
        call.Second == null ? "" : Format("{0:0.###}", call.SecondTime),
        Format("{0:+0.###;-0.###;0}", call.TotalTime)
      }) {Tag = node});
      foreach (var child in node.Children)
        Add(child, depth + 1);
    }

    /// <summary>
    /// The invariant culture keeps '.' as the decimal separator whatever the user's locale.
    /// </summary>
    private static string Format(string format, double value) { return string.Format(CultureInfo.InvariantCulture, format, value); }
  }

  [SnapshotComponent]
  public class RawViewFactory : IViewFactory
  {
    public ViewType Type { get { return ViewType.RawView; } }

    public ISnapshotView CreateView(Lifetime lifetime, ITabRoot root)
    {
      return new RawView((DiffTabRoot) root);
    }
  }
}
