using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.UI;

namespace JetBrains.dotTrace.SnapShotViews
{
  /// <summary>Shows the current snapshot in the main window: a tab control whose first tab is the call tree of all threads;
  /// the active tab's view answers the data context.</summary>
  [ShellComponent]
  public class UiManager : IUIManager, ITabManager
  {
    private readonly IWinFormsMainWindow myMainWindow;
    private readonly Util.Lazy.Lazy<IApplicationDescriptor> myDescriptor;
    private readonly IFiltersManager myFilters;
    private PerformanceSnapshot mySnapshot;
    private TabControl myTabControl = new TabControl();
    private readonly List<ITab> myTabs = new List<ITab>();

    public UiManager(Lifetime lifetime, IWinFormsMainWindow mainWindow, DataContexts dataContexts, Util.Lazy.Lazy<IApplicationDescriptor> descriptor, IFiltersManager filters)
    {
      myMainWindow = mainWindow;
      myDescriptor = descriptor;
      myFilters = filters;
      dataContexts.RegisterDataRule(lifetime, "SnapshotView", PerformanceDataConstants.SnapshotView, dc => ActiveView);
      dataContexts.RegisterDataRule(lifetime, "RootNodeProvider", Model.DataConstants.RootNodeProvider, dc => ActiveView);
      dataContexts.RegisterDataRule(lifetime, "FocusedNode", UIModelDataConstants.FocusedNodeProvider, dc => ActiveView == null ? null : ActiveView.FocusedNode);
      dataContexts.RegisterDataRule(lifetime, "UnfilteredNodeWalker", Model.DataConstants.UnfilteredNodeWalker, dc => Walker(view =>
      {
        var modules = mySnapshot.ComponentContainer.TryGetComponent<SystemModulesSnapshotComponent>();
        return modules == null ? null : TreeNodeWalkers.MyCode(view, node => modules.IsMyCode(node.FunctionId));
      }));
      dataContexts.RegisterDataRule(lifetime, "InterestedNodeWalker", Model.DataConstants.InterestedNodeWalker, dc => Walker(TreeNodeWalkers.Important));
      dataContexts.RegisterDataRule(lifetime, "SiblingWalker", Model.DataConstants.SiblingWalker, dc => Walker(TreeNodeWalkers.Siblings));
      dataContexts.RegisterDataRule(lifetime, "SubtreeRootWalker", Model.DataConstants.SubtreeRootWalker, dc => Walker(TreeNodeWalkers.SubtreeRoot));
    }

    /// <summary>The walker over the active view's tree.</summary>
    private object Walker(System.Func<ISnapshotView, TreeModelApi.ITreeNodeWalker> create)
    {
      return ActiveView == null ? null : create(ActiveView);
    }

    public IList<ITab> Tabs { get { return myTabs; } }

    public SourceView.SourceViewUI.SourceCodeView SourceCodeView { get { return null; } }

    public ITab ActiveTab { get { return myTabs.FirstOrDefault(tab => tab.ContainerControl == myTabControl.SelectedTab); } }

    private ISnapshotView ActiveView
    {
      get { var tab = ActiveTab as ViewTab; return tab == null ? null : tab.View; }
    }

    public void ActivateTab(ITab tab)
    {
      myTabControl.SelectedTab = (TabPage) tab.ContainerControl;
    }

    public void UpdateTitle(string snapshotName)
    {
      var product = myDescriptor.Value.ProductName;
      myMainWindow.SetTitle(snapshotName == null ? product : snapshotName + " - " + product);
    }

    /// <summary>Shows the snapshot while the lifetime lasts.</summary>
    private void Show(Lifetime lifetime, PerformanceSnapshot snapshot)
    {
      mySnapshot = snapshot;
      lifetime.AddAction(() =>
      {
        mySnapshot = null;
        myTabs.Clear();
        myMainWindow.SetContent(new Panel {Dock = DockStyle.Fill});
        myTabControl.Dispose();
        UpdateTitle(null);
      });
      myTabControl = new TabControl {Dock = DockStyle.Fill, Name = "Tabs"};
      var tab = new ViewTab("All threads", new CallTreeView(lifetime, snapshot.Root, myFilters.FilterZeroPercent));
      myTabs.Add(tab);
      myTabControl.TabPages.Add((TabPage) tab.ContainerControl);
      myMainWindow.SetContent(myTabControl);
      UpdateTitle(snapshot.PresentableName);
      tab.View.Control.Focus();
    }

    /// <summary>Shows each snapshot in the main window while it is open.</summary>
    [SnapshotComponent]
    public class SnapshotTabs
    {
      public SnapshotTabs(Lifetime lifetime, PerformanceSnapshot snapshot, UiManager uiManager)
      {
        uiManager.Show(lifetime, snapshot);
      }
    }

    private sealed class ViewTab : ITab
    {
      public ViewTab(string text, ISnapshotView view)
      {
        View = view;
        ContainerControl = new TabPage(text) {Controls = {view.Control}};
      }

      public ISnapshotView View { get; private set; }
      public string Text { get { return ContainerControl.Text; } }
      public Control ContainerControl { get; private set; }
      public bool CanBeClosed { get { return false; } }
    }
  }
}
