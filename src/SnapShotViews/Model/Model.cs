using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.UI.Controls.BaseItemControls;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.dotTrace.SnapShotViews.Model
{
  /// <summary>A node of a tree view: the snapshot node it shows, and its parent and children in the view (those of the
  /// snapshot node's children that the view shows).</summary>
  public class AbstractTreeNode : IAbstractTreeNode
  {
    private readonly Func<ICallTreeNode<IMeasureNode>, bool> myShown;
    private readonly Func<ICallTreeNode<IMeasureNode>, IEnumerable<ICallTreeNode<IMeasureNode>>> myChildrenOf;
    private List<AbstractTreeNode> myChildren;

    /// <summary>The view shows under a node the nodes <paramref name="childrenOf"/> gives (by default the snapshot node's children) that <paramref name="shown"/> lets through.</summary>
    public AbstractTreeNode(AbstractTreeNode parent, ICallTreeNode<IMeasureNode> data, Func<ICallTreeNode<IMeasureNode>, bool> shown = null,
      Func<ICallTreeNode<IMeasureNode>, IEnumerable<ICallTreeNode<IMeasureNode>>> childrenOf = null)
    {
      Parent = parent;
      Data = data;
      myShown = shown ?? (node => true);
      myChildrenOf = childrenOf ?? (node => node.Children);
    }

    public AbstractTreeNode Parent { get; private set; }
    public ICallTreeNode<IMeasureNode> Data { get; private set; }

    public IList<AbstractTreeNode> Children
    {
      get { return myChildren ?? (myChildren = myChildrenOf(Data).Where(myShown).Select(child => new AbstractTreeNode(this, child, myShown, myChildrenOf)).ToList()); }
    }

    public bool IsLeaf { get { return !myChildrenOf(Data).Any(myShown); } }

    /// <summary>The depth of the node in the view: 0 for the view's root.</summary>
    public int Level { get { return Parent == null ? 0 : Parent.Level + 1; } }
  }

  public interface IRootNodeProvider
  {
    ICallTreeNode<IMeasureNode> Root { get; }
  }

  public static class DataConstants
  {
    public static readonly DataConstant<IRootNodeProvider> RootNodeProvider = new DataConstant<IRootNodeProvider>("RootNodeProvider");
    public static readonly DataConstant<ITreeNodeWalker> UnfilteredNodeWalker = new DataConstant<ITreeNodeWalker>("UnfilteredNodeWalker");
    public static readonly DataConstant<ITreeNodeWalker> InterestedNodeWalker = new DataConstant<ITreeNodeWalker>("InterestedNodeWalker");
    public static readonly DataConstant<ITreeNodeWalker> SiblingWalker = new DataConstant<ITreeNodeWalker>("SiblingWalker");
    public static readonly DataConstant<ITreeNodeWalker> SubtreeRootWalker = new DataConstant<ITreeNodeWalker>("SubtreeRootWalker");
    public static readonly DataConstant<ITreeTraversalProvider> TreeTraversalProvider = new DataConstant<ITreeTraversalProvider>("TreeTraversalProvider");
    /// <summary>The snapshot node of the focused node.</summary>
    public static readonly DataConstant<ICallTreeNode<IMeasureNode>> CallStackNodeProvider = new DataConstant<ICallTreeNode<IMeasureNode>>("CallStackNodeProvider");
    public static readonly DataConstant<SnapShotApi.Providers.IFunctionFilenameProvider> FunctionFilenameProvider = new DataConstant<SnapShotApi.Providers.IFunctionFilenameProvider>("FunctionFilenameProvider");
  }

  /// <summary>The views a tab can show.</summary>
  public enum ViewType
  {
    /// <summary>The functions called under the tab's root, as a list.</summary>
    PlainList,
    Overview,
    CallTree,
    /// <summary>Every call in one list, with its figures in columns (the differences of a comparison).</summary>
    RawView
  }

  public static class UIModelDataConstants
  {
    public static readonly DataConstant<AbstractTreeNode> FocusedNodeProvider = new DataConstant<AbstractTreeNode>("FocusedNodeProvider");
    public static readonly DataConstant<ITreeNodeFinder> FindBySigProvider = new DataConstant<ITreeNodeFinder>("FindBySigProvider");
    public static readonly DataConstant<INavigatorController> NavigatorController = new DataConstant<INavigatorController>("NavigatorController");
    public static readonly DataConstant<INodePropertiesProvider> NodePropertiesProvider = new DataConstant<INodePropertiesProvider>("NodePropertiesProvider");
  }

  /// <summary>Shows the facts of the focused node.</summary>
  public interface INodePropertiesProvider
  {
    /// <summary>A form with the facts of the focused node; null where no node is focused.</summary>
    System.Windows.Forms.Form GetQuickInfoForm();
  }
}

namespace JetBrains.dotTrace.SnapShotViews.Model.IUiManager
{
  /// <summary>A tab of the main window: its text and icon, whether the user may close it and whether it shows the source
  /// view; the control its content goes into. It lives from <see cref="ITabManager.CreateTab"/> until it is closed.</summary>
  public interface ITab : IDisposable
  {
    IProperty<RichText> Text { get; }
    IProperty<IconId> Icon { get; }
    IProperty<bool> CanBeClosed { get; }
    IProperty<bool> ShowSourceView { get; }
    Control ContainerControl { get; }
    /// <summary>Ends when the tab closes.</summary>
    Lifetime Lifetime { get; }
    void Close();
  }

  /// <summary>The tabs of the main window, in their order, and the one shown.</summary>
  public interface ITabManager
  {
    IList<ITab> Tabs { get; }
    IProperty<ITab> ActiveTab { get; }
    /// <summary>Adds an empty tab at the end.</summary>
    ITab CreateTab();
  }

  public interface IUIManager
  {
    /// <summary>Shows the snapshot's name in the main window's title.</summary>
    void UpdateTitle(string snapshotName);

    /// <summary>The source view of the source preview, which the active tab shows where it shows the source view.</summary>
    SourceView.SourceViewUI.SourceCodeView SourceCodeView { get; }

    /// <summary>Where the active tab shows the source preview: beside its content, below it, or not at all.</summary>
    IProperty<PanelOrientation> SourcePreviewOrientation { get; }
  }

  public enum PanelOrientation
  {
    Hidden,
    Right,
    Bottom
  }
}
