using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.SnapShotViews.Model
{
  /// <summary>A node of a tree view: the snapshot node it shows, and its parent and children in the view (those of the
  /// snapshot node's children that the view shows).</summary>
  public class AbstractTreeNode
  {
    private readonly Func<ICallTreeNode<IMeasureNode>, bool> myShown;
    private List<AbstractTreeNode> myChildren;

    public AbstractTreeNode(AbstractTreeNode parent, ICallTreeNode<IMeasureNode> data, Func<ICallTreeNode<IMeasureNode>, bool> shown = null)
    {
      Parent = parent;
      Data = data;
      myShown = shown ?? (node => true);
    }

    public AbstractTreeNode Parent { get; private set; }
    public ICallTreeNode<IMeasureNode> Data { get; private set; }

    public IList<AbstractTreeNode> Children
    {
      get { return myChildren ?? (myChildren = Data.Children.Where(myShown).Select(child => new AbstractTreeNode(this, child, myShown)).ToList()); }
    }

    public bool IsLeaf { get { return !Data.Children.Any(myShown); } }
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
    public static readonly DataConstant<SnapShotApi.Providers.IFunctionFilenameProvider> FunctionFilenameProvider = new DataConstant<SnapShotApi.Providers.IFunctionFilenameProvider>("FunctionFilenameProvider");
  }

  public static class UIModelDataConstants
  {
    public static readonly DataConstant<AbstractTreeNode> FocusedNodeProvider = new DataConstant<AbstractTreeNode>("FocusedNodeProvider");
  }
}

namespace JetBrains.dotTrace.SnapShotViews.Model.IUiManager
{
  /// <summary>A tab of the main window.</summary>
  public interface ITab
  {
    string Text { get; }
    Control ContainerControl { get; }
    bool CanBeClosed { get; }
  }

  public interface ITabManager
  {
    IList<ITab> Tabs { get; }
    ITab ActiveTab { get; }
    void ActivateTab(ITab tab);
  }

  public interface IUIManager
  {
    /// <summary>Shows the snapshot's name in the main window's title.</summary>
    void UpdateTitle(string snapshotName);

    /// <summary>The source view of the active tab's preview; null where there is none.</summary>
    SourceView.SourceViewUI.SourceCodeView SourceCodeView { get; }
  }
}
