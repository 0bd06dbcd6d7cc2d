using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab
{
  /// <summary>Builds the view of one view type on a tab root. A [SnapshotComponent] that implements it is what makes its
  /// view type one that tabs can open.</summary>
  public interface IViewFactory
  {
    ViewType Type { get; }
    ISnapshotView CreateView(Lifetime lifetime, ITabRoot root);
  }

  /// <summary>A view open in a tab.</summary>
  public sealed class TabView
  {
    public TabView(ViewType type, ISnapshotView view)
    {
      Type = type;
      View = view;
    }

    public ViewType Type { get; private set; }
    public ISnapshotView View { get; private set; }
  }

  /// <summary>A tab of the snapshot: its root, and the views opened on it, a page each; the active one is shown.</summary>
  public sealed class PerformanceTab
  {
    private readonly PerformanceTabTracker myTracker;
    private readonly List<TabView> myViews = new List<TabView>();
    private readonly TabControl myPages = new TabControl {Dock = DockStyle.Fill, Alignment = TabAlignment.Bottom, Name = "Views"};

    internal PerformanceTab(PerformanceTabTracker tracker, ITab tab, ITabRoot tabRoot)
    {
      myTracker = tracker;
      Tab = tab;
      TabRoot = tabRoot;
      ActiveTab = new Property<TabView>("ActiveView");
      tab.ContainerControl.Controls.Add(myPages);
      myPages.SelectedIndexChanged += (sender, e) => ActiveTab.Value = myViews.FirstOrDefault(view => view.View.Control.Parent == myPages.SelectedTab);
      ActiveTab.Change.Advise(tab.Lifetime, args => myPages.SelectedTab = (TabPage) args.New.View.Control.Parent);
    }

    public ITab Tab { get; private set; }
    public ITabRoot TabRoot { get; private set; }

    /// <summary>The view shown.</summary>
    public IProperty<TabView> ActiveTab { get; private set; }

    /// <summary>Shows the view of the type, opened on first use, and makes this tab the one shown.</summary>
    public TabView OpenView(ViewType type)
    {
      return OpenView(type, true);
    }

    internal TabView OpenView(ViewType type, bool activate)
    {
      var view = myViews.FirstOrDefault(v => v.Type == type);
      if (view == null)
      {
        view = new TabView(type, myTracker.CreateView(Tab.Lifetime, type, TabRoot));
        myViews.Add(view);
        myPages.TabPages.Add(new TabPage(Regex.Replace(type.ToString(), "\\B([A-Z])", " $1")) {Controls = {view.View.Control}});
      }
      ActiveTab.Value = view;
      if (activate) myTracker.Activate(this);
      view.View.Control.Focus();
      return view;
    }
  }

  /// <summary>The tabs of a snapshot: the first one, of all threads, opens with the snapshot and stays; others open on roots
  /// the commands build. The active tab's active view answers the data context.</summary>
  [SnapshotComponent]
  public class PerformanceTabTracker
  {
    private readonly Lifetime myLifetime;
    private readonly ITabManager myTabManager;
    private readonly IList<IViewFactory> myFactories;
    private readonly List<PerformanceTab> myTabs = new List<PerformanceTab>();
    private readonly Property<PerformanceTab> myActiveTabData = new Property<PerformanceTab>("ActiveTabData");

    public PerformanceTabTracker(Lifetime lifetime, PerformanceSnapshot snapshot, ITabManager tabManager, IList<IViewFactory> factories, DataContexts dataContexts)
    {
      myLifetime = lifetime;
      myTabManager = tabManager;
      myFactories = factories;
      tabManager.ActiveTab.Change.Advise(lifetime, args => Sync());
      dataContexts.RegisterDataRule(lifetime, "SnapshotView", PerformanceDataConstants.SnapshotView, dc => ActiveView);
      dataContexts.RegisterDataRule(lifetime, "FoldStrategyContainer", PerformanceDataConstants.FoldStrategyContainer, dc => ActiveView as TreeViews.IFoldStrategyContainer);
      dataContexts.RegisterDataRule(lifetime, "RootNodeProvider", Model.DataConstants.RootNodeProvider, dc => ActiveView);
      dataContexts.RegisterDataRule(lifetime, "FocusedNode", UIModelDataConstants.FocusedNodeProvider, dc => ActiveView == null ? null : ActiveView.FocusedNode);
      dataContexts.RegisterDataRule(lifetime, "UnfilteredNodeWalker", Model.DataConstants.UnfilteredNodeWalker, dc => Walker(view =>
      {
        var modules = snapshot.ComponentContainer.TryGetComponent<SystemModulesSnapshotComponent>();
        return modules == null ? null : TreeNodeWalkers.MyCode(view, node => modules.IsMyCode(node.FunctionId));
      }));
      dataContexts.RegisterDataRule(lifetime, "InterestedNodeWalker", Model.DataConstants.InterestedNodeWalker, dc => Walker(TreeNodeWalkers.Important));
      dataContexts.RegisterDataRule(lifetime, "SiblingWalker", Model.DataConstants.SiblingWalker, dc => Walker(TreeNodeWalkers.Siblings));
      dataContexts.RegisterDataRule(lifetime, "SubtreeRootWalker", Model.DataConstants.SubtreeRootWalker, dc => Walker(TreeNodeWalkers.SubtreeRoot));
      dataContexts.RegisterDataRule(lifetime, "CallStackNodeProvider", Model.DataConstants.CallStackNodeProvider, dc => ActiveView == null || ActiveView.FocusedNode == null ? null : ActiveView.FocusedNode.Data);
      dataContexts.RegisterDataRule(lifetime, "TreeTraversalProvider", Model.DataConstants.TreeTraversalProvider, dc => FocusedNodeServices());
      dataContexts.RegisterDataRule(lifetime, "RichTextPresenter", PerformanceDataConstants.RichTextPresenter, dc => FocusedNodeServices());
      dataContexts.RegisterDataRule(lifetime, "NodePropertiesProvider", UIModelDataConstants.NodePropertiesProvider, dc => FocusedNodeServices());
      CreateTab(new CallTreeNodeTabRoot(snapshot.Root.Name, snapshot.Root), ViewType.CallTree, true, false);
    }

    public IEnumerable<PerformanceTab> PerformanceTabs { get { return myTabs; } }

    /// <summary>The commands' services on the active call tree view's focused node.</summary>
    private object FocusedNodeServices()
    {
      var view = ActiveView as CallTreeView;
      return view == null || view.FocusedNode == null ? null : new FocusedNodeServices(view);
    }

    /// <summary>The snapshot's tab shown; null while a tab of another kind is shown.</summary>
    public IProperty<PerformanceTab> ActiveTabDataSink { get { return myActiveTabData; } }

    /// <summary>Opens a tab on the root, in the view of the type; the tab's lifetime ends when it closes.</summary>
    public Lifetime CreateTab(ITabRoot tabRoot, ViewType viewType, bool activate = true, bool canBeClosed = true)
    {
      var tab = myTabManager.CreateTab();
      tab.Text.Value = tabRoot.Name;
      tab.CanBeClosed.Value = canBeClosed;
      var performanceTab = new PerformanceTab(this, tab, tabRoot);
      myTabs.Add(performanceTab);
      tab.Lifetime.AddAction(() =>
      {
        myTabs.Remove(performanceTab);
        Sync();
      });
      myLifetime.AddAction(tab.Close);
      performanceTab.OpenView(viewType, activate);
      // A call tree's or a comparison's tab shows its plain list on a page beside it.
      if (viewType == ViewType.CallTree || viewType == ViewType.RawView)
      {
        performanceTab.OpenView(ViewType.PlainList, false);
        performanceTab.OpenView(viewType, activate);
      }
      Sync();
      return tab.Lifetime;
    }

    internal void Activate(PerformanceTab tab)
    {
      myTabManager.ActiveTab.Value = tab.Tab;
    }

    internal ISnapshotView CreateView(Lifetime lifetime, ViewType type, ITabRoot tabRoot)
    {
      return myFactories.Single(factory => factory.Type == type).CreateView(lifetime, tabRoot);
    }

    private void Sync()
    {
      myActiveTabData.Value = myTabs.FirstOrDefault(tab => tab.Tab == myTabManager.ActiveTab.Value);
    }

    private ISnapshotView ActiveView
    {
      get
      {
        var tab = myActiveTabData.Value;
        return tab == null || tab.ActiveTab.Value == null ? null : tab.ActiveTab.Value.View;
      }
    }

    /// <summary>The walker over the active view's tree.</summary>
    private object Walker(System.Func<ISnapshotView, TreeModelApi.ITreeNodeWalker> create)
    {
      return ActiveView == null ? null : create(ActiveView);
    }
  }
}
