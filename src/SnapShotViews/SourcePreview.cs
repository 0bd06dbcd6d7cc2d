using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.SourceView.SourceServices.Interface;

namespace JetBrains.dotTrace.SnapShotViews
{
  /// <summary>The source preview: the UI manager's source view, placed in the active tab beside (right) or below (bottom)
  /// its content, as the orientation says, with a splitter; none in a tab that does not show the source view. While it
  /// shows, it follows the source file of the data context of the focused control.</summary>
  [ShellComponent]
  public class SourcePreview
  {
    private readonly IUIManager myUiManager;
    private readonly ITabManager myTabManager;
    private readonly Splitter mySplitter = new Splitter();
    private LifetimeDefinition myActiveTabLifetime;
    private Control myPage;

    public SourcePreview(Lifetime lifetime, IUIManager uiManager, ITabManager tabManager, DataContexts dataContexts)
    {
      myUiManager = uiManager;
      myTabManager = tabManager;
      tabManager.ActiveTab.Change.Advise(lifetime, args =>
      {
        if (myActiveTabLifetime != null) myActiveTabLifetime.Terminate();
        myActiveTabLifetime = Lifetimes.Define(lifetime, "ActiveTab");
        if (args.New != null) args.New.ShowSourceView.Change.Advise(myActiveTabLifetime.Lifetime, showArgs => Place());
        Place();
      });
      uiManager.SourcePreviewOrientation.Change.Advise(lifetime, args => Place());
      var view = uiManager.SourceCodeView;
      var timer = new Timer {Interval = 250};
      timer.Tick += (sender, args) =>
      {
        if (view.Parent == null) return;
        var source = Lifetimes.Using(contextLifetime => dataContexts.CreateOnActiveControl(contextLifetime).GetData(SourceDataConstants.SourceFile));
        view.ShowSource(source == null ? null : source.Filename, source == null ? 0 : source.Line);
      };
      timer.Start();
      lifetime.AddDispose(timer);
      Place();
    }

    private void Place()
    {
      var view = myUiManager.SourceCodeView;
      var tab = myTabManager.ActiveTab.Value;
      var orientation = myUiManager.SourcePreviewOrientation.Value;
      if (myPage != null)
      {
        myPage.ControlAdded -= KeepAtEdge;
        myPage.Controls.Remove(view);
        myPage.Controls.Remove(mySplitter);
        myPage = null;
      }
      if (tab == null || !tab.ShowSourceView.Value || orientation == PanelOrientation.Hidden) return;
      myPage = tab.ContainerControl;
      view.Dock = mySplitter.Dock = orientation == PanelOrientation.Right ? DockStyle.Right : DockStyle.Bottom;
      var size = (myPage.Parent ?? myPage).ClientSize; // a page not laid out yet has no size of its own
      view.Width = size.Width / 3;
      view.Height = size.Height / 3;
      myPage.Controls.Add(mySplitter);
      myPage.Controls.Add(view);
      myPage.ControlAdded += KeepAtEdge;
    }

    /// <summary>Keeps the view and its splitter last among the page's controls, so that they are docked first, at the edge,
    /// and the tab's content fills the rest.</summary>
    private void KeepAtEdge(object sender, ControlEventArgs args)
    {
      myPage.Controls.SetChildIndex(mySplitter, myPage.Controls.Count - 1);
      myPage.Controls.SetChildIndex(myUiManager.SourceCodeView, myPage.Controls.Count - 1);
    }
  }
}
