/*
 * Starts the viewer in three ways. The first goes through ViewerUnderTest, whose container is
 * composed without the licence checker, so the main window is still up when the test runs. The
 * other two call Program.Main on a thread of its own and wait up to 30 seconds for it to return 0.
 * The last of these hands Main a text file under a snapshot name and keeps the message box it
 * raises open for about three seconds.
 */
using System.IO;
using System.Threading;
using JetBrains.dotTrace.Starter;
using Xunit;

namespace Tests.Viewer
{
  public class StartTests
  {
    [Fact]
    public void BehindTheLicenceCheckTheMainWindowShowsTitledWithTheProductName()
    {
      ViewerUnderTest.Run(viewer =>
      {
        Assert.True(viewer.MainWindow.Visible);
        Assert.Equal(viewer.BuildApplicationDescriptor().ProductName, viewer.MainWindow.Text);
        Assert.Same(viewer.MainWindow, viewer.Get<JetBrains.dotTrace.UI.IWinFormsMainWindow>());
      });
    }

    [Fact]
    public void ANormalStartHasItsMainWindowClosedByTheLicenceCheck()
    {
      int? exitCode = null;
      // Main runs on its own thread so Join can bound the wait; if Main never returns, Join gives
      // false and exitCode stays null.
      var thread = new Thread(() => exitCode = Program.Main(new string[0]));
      thread.Start();
      Assert.True(thread.Join(30000), "the main window stayed open");
      Assert.Equal(0, exitCode);
    }

    [Fact]
    public void ANormalStartWithAFileThatIsNoSnapshotEndsThoughItsMessageIsUpWhenTheLicenceCheckComes()
    {
      var path = Path.Combine(Path.GetDirectoryName(OpenSnapshotTests.Data("sample.dtp")), "notes.dtp");
      File.WriteAllText(path, "not a snapshot");
      int? exitCode = null;
      var thread = new Thread(() => ViewerUnderTest.CloseMessageBoxWhile(() => exitCode = Program.Main(new[] {path})));
      ViewerUnderTest.Answering = true; // the message stays up until the check has come, then is answered
      try
      {
        thread.Start();
        // While Answering is true, the timer in CloseMessageBoxWhile skips its ticks; once it is
        // cleared, the next 50 ms tick closes the box and Main can go on.
        Thread.Sleep(3000);
        ViewerUnderTest.Answering = false;
        Assert.True(thread.Join(30000), "the main window stayed open");
        Assert.Equal(0, exitCode);
      }
      finally { ViewerUnderTest.Answering = false; }
    }
  }
}
