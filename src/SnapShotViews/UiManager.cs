using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.UI;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.dotTrace.SnapShotViews
{
  /// <summary>The main window's tabs, in a tab control that fills the window, and its title.</summary>
  [ShellComponent]
  public class UiManager : IUIManager, ITabManager
  {
    private readonly IWinFormsMainWindow myMainWindow;
    private readonly Util.Lazy.Lazy<IApplicationDescriptor> myDescriptor;
    private readonly TabControl myTabControl = new TabControl {Dock = DockStyle.Fill, Name = "Tabs"};
    private readonly List<ITab> myTabs = new List<ITab>();
    private readonly Property<ITab> myActiveTab = new Property<ITab>("ActiveTab");

    public UiManager(Lifetime lifetime, IWinFormsMainWindow mainWindow, Util.Lazy.Lazy<IApplicationDescriptor> descriptor)
    {
      myMainWindow = mainWindow;
      myDescriptor = descriptor;
      myTabControl.SelectedIndexChanged += (sender, e) =>
        myActiveTab.Value = myTabs.FirstOrDefault(tab => tab.ContainerControl == myTabControl.SelectedTab);
      myActiveTab.Change.Advise(lifetime, args =>
      {
        if (args.New != null) myTabControl.SelectedTab = (TabPage) args.New.ContainerControl;
      });
      mainWindow.SetContent(myTabControl);
    }

    public IList<ITab> Tabs { get { return myTabs.AsReadOnly(); } }

    public IProperty<ITab> ActiveTab { get { return myActiveTab; } }

    public ITab CreateTab()
    {
      var tab = new Tab(this);
      myTabs.Add(tab);
      myTabControl.TabPages.Add((TabPage) tab.ContainerControl);
      if (myActiveTab.Value == null) myActiveTab.Value = tab;
      return tab;
    }

    private void Remove(Tab tab)
    {
      var index = myTabs.IndexOf(tab);
      if (index < 0) return;
      myTabs.RemoveAt(index);
      // The tab before the closed one takes its place, before its page goes (the tab control would else select a page no longer there).
      if (myActiveTab.Value == tab) myActiveTab.Value = myTabs.Count == 0 ? null : myTabs[System.Math.Max(0, index - 1)];
      if (myTabs.Count == 0) myTabControl.SelectedIndex = -1;
      myTabControl.TabPages.Remove((TabPage) tab.ContainerControl);
    }

    public void UpdateTitle(string snapshotName)
    {
      var product = myDescriptor.Value.ProductName;
      myMainWindow.SetTitle(snapshotName == null ? product : snapshotName + " - " + product);
    }

    /// <summary>Shows each snapshot's name in the title while it is open.</summary>
    [SnapshotComponent]
    public class SnapshotTitle
    {
      public SnapshotTitle(Lifetime lifetime, PerformanceSnapshot snapshot, IUIManager uiManager)
      {
        uiManager.UpdateTitle(snapshot.PresentableName);
        lifetime.AddAction(() => uiManager.UpdateTitle(null));
      }
    }

    /// <summary>A tab page of the tab control.</summary>
    private sealed class Tab : ITab
    {
      private readonly UiManager myOwner;
      private readonly LifetimeDefinition myLifetime = Lifetimes.Define(EternalLifetime.Instance, "Tab");

      public Tab(UiManager owner)
      {
        myOwner = owner;
        var page = new TabPage();
        ContainerControl = page;
        Text = new Property<RichText>("Text", "");
        Text.Change.Advise(Lifetime, args => page.Text = args.New == null ? "" : args.New.Text);
        Icon = new Property<IconId>("Icon");
        CanBeClosed = new Property<bool>("CanBeClosed", true);
        ShowSourceView = new Property<bool>("ShowSourceView", true);
      }

      public IProperty<RichText> Text { get; private set; }
      public IProperty<IconId> Icon { get; private set; }
      public IProperty<bool> CanBeClosed { get; private set; }
      public IProperty<bool> ShowSourceView { get; private set; }
      public Control ContainerControl { get; private set; }
      public Lifetime Lifetime { get { return myLifetime.Lifetime; } }

      public void Close()
      {
        if (Lifetime.IsTerminated) return;
        myOwner.Remove(this);
        myLifetime.Terminate();
        ContainerControl.Dispose();
      }

      public void Dispose() { Close(); }
    }
  }
}
