/*
 * Gives the commands that act on a call tree view's focused node what they read from it. A
 * traversal starts at the focused node and visits the children the view shows, each parent before
 * its children. Each node is presented with the line text that CallTreeView.Format builds. The
 * quick info form lists the node's function or thread, time, own time and calls.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.QuickInfo;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.UI.RichText;

namespace JetBrains.dotTrace.SnapShotViews.Performance
{
  /// <summary>Presents a node of a tree view as a line of rich text.</summary>
  public interface IRichTextNodePresenter<out T>
  {
    RichText RepresentNode(IAbstractTreeNode node);
  }

  /// <summary>What the commands on the focused node of a call tree view read: its subtree as shown, each node as a line
  /// of rich text, and its facts.</summary>
  public class FocusedNodeServices : ITreeTraversalProvider, IRichTextNodePresenter<ICallTreeNode<IMeasureNode>>, INodePropertiesProvider
  {
    private readonly CallTreeView myView;

    public FocusedNodeServices(CallTreeView view)
    {
      myView = view;
    }

    /// <summary>
    /// The traversal root follows the view's focus as it is at the time of the call.
    /// </summary>
    public IAbstractTreeNode Root { get { return myView.FocusedNode; } }

    public void TraverseTree(AbstractTreeNodeAction action)
    {
      Traverse(myView.FocusedNode, action);
    }

    private static void Traverse(AbstractTreeNode node, AbstractTreeNodeAction action)
    {
      // Pre-order traversal over the shown children, so filtered and folded calls are skipped as
      // the view skips them.
      action(node);
      foreach (var child in node.Children) Traverse(child, action);
    }

    /// <summary>The node's line as the view shows it, the function's name in bold.</summary>
    public RichText RepresentNode(IAbstractTreeNode node)
    {
      var measure = ((AbstractTreeNode) node).Data.Data;
      var line = myView.Format(measure);
      // Splits the line at the first ordinal match of the name, so that only the name is set in
      // bold. The trailing newline lets the presented lines be joined into a block of text.
      var name = line.IndexOf(measure.Name, System.StringComparison.Ordinal);
      return new RichText(line.Substring(0, name)) + new RichText(measure.Name, new TextStyle(System.Drawing.FontStyle.Bold))
        + new RichText(line.Substring(name + measure.Name.Length) + "\n");
    }

    public Form GetQuickInfoForm()
    {
      var node = myView.FocusedNode;
      // With nothing focused there is no form to show.
      if (node == null) return null;
      var measure = node.Data.Data;
      // Own time is the call's time minus the time of all its callees in the data tree, not only
      // the callees the view shows. For example, 100 ms with callees of 30 ms and 50 ms gives 20
      // ms.
      var ownTime = measure.TotalTime - node.Data.Children.Sum(child => child.Data.TotalTime);
      var rootTime = myView.Root.Data.TotalTime;
      var facts = new List<KeyValuePair<string, string>>();
      // A node without a signature is listed by its name as a thread.
      if (node.Data.Signature != null)
      {
        facts.Add(Fact("Function", node.Data.Signature.ToString()));
        facts.Add(Fact("Assembly", node.Data.Signature.ModulePath.Name));
      }
      else facts.Add(Fact("Thread", measure.Name));
      // The share is taken of the view root's time, as in the tree line, and is 0 when the root
      // took no time.
      facts.Add(Fact("Time", string.Format(CultureInfo.InvariantCulture, "{0:0.###} ms ({1:0.00}%)", measure.TotalTime, rootTime > 0 ? measure.TotalTime * 100 / rootTime : 0)));
      facts.Add(Fact("Own time", string.Format(CultureInfo.InvariantCulture, "{0:0.###} ms", ownTime)));
      facts.Add(Fact("Calls", measure.Calls.ToString(CultureInfo.InvariantCulture)));
      return new QuickInfoForm("Properties of " + measure.Name, facts);
    }

    private static KeyValuePair<string, string> Fact(string name, string value) { return new KeyValuePair<string, string>(name, value); }
  }
}
