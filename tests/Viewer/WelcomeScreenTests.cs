/*
 * Starts the viewer with no snapshot and checks that Home is the only tab, unclosable, active and
 * without a source preview. It then opens sample.dtp through the welcome screen's executor and
 * waits for a second tab. The window title then starts with the file name, and Home stays first.
 */
using System.Linq;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.Util;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The welcome screen: the Home tab at start, and its executor's Open.</summary>
  public class WelcomeScreenTests
  {
    [Fact]
    public void TheUnclosableHomeTabIsThereAtStartAndItsOpenOpensASnapshotInATabOfItsOwn()
    {
      var path = OpenSnapshotTests.Data("sample.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        var tabs = viewer.Get<ITabManager>();
        var home = tabs.Tabs.Single();
        Assert.Equal("Home", home.Text.Value.Text);
        Assert.False(home.CanBeClosed.Value);
        Assert.False(home.ShowSourceView.Value);
        Assert.Same(home, tabs.ActiveTab.Value);

        viewer.Get<IWelcomeScreenActionsExecutor>().Open(FileSystemPath.Parse(path), null);
        // PumpUntil stops after ten seconds without failing; if the tab never came, the title and
        // order checks below fail instead.
        ViewerUnderTest.PumpUntil(() => tabs.Tabs.Count == 2);
        Assert.Equal("sample.dtp - " + viewer.BuildApplicationDescriptor().ProductName, viewer.MainWindow.Text);
        Assert.Same(home, tabs.Tabs[0]);
      });
    }
  }
}
