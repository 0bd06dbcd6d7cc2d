/*
 * Exercises the Help menu by executing its actions through the action manager and observing their
 * effects. The opened addresses are read from UriOpener.Opened, and topics and tutorials from a
 * recording tracker injected through ViewerUnderTest.Registering. Text dialogs are read and closed
 * by a polling timer, and the log file is read from disk. The licence commands are checked before
 * and after a licence checker component is registered on the viewer's container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.Env.Components;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.Components;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.Threading;
using JetBrains.UI.Application;
using JetBrains.UI.License.LicenseServerSupport.JBAccount;
using JetBrains.Util.Logging;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The Help menu's commands through the action manager, behind the licence check.</summary>
  public class HelpMenuTests
  {
    /// <summary>
    /// The address the homepage and help actions are expected to build on; homepage results are
    /// compared after trimming a trailing slash.
    /// </summary>
    private const string Product = "http://www.profiler-vendor.example/profiler";

    /// <summary>Records what is reported to it.</summary>
    private sealed class RecordingTracker : IActivityTrackingManager
    {
      public readonly List<string> Reports = new List<string>();
      /// <summary>
      /// Only the three reporting methods record anything; the tracking state is simply null.
      /// </summary>
      public IProperty<ActivityTrackingState> TrackingState { get { return null; } }
      public void TrackShowHelp(string keyword) { Reports.Add("help " + keyword); }
      public void TrackShowTutorial(string url) { Reports.Add("tutorial " + url); }
      public void RunAction(string action, string description) { Reports.Add("action " + action); }
    }

    private static string LastOpened(Func<bool> run)
    {
      // Demands that the action succeeds and opens exactly one address, and returns that address.
      var before = UriOpener.Opened.Count;
      Assert.True(run());
      Assert.Equal(before + 1, UriOpener.Opened.Count);
      return UriOpener.Opened.Last();
    }

    /// <summary>Runs the action, closing each dialog it shows; the caption and lines of the last one.</summary>
    private static string[] DialogOf(Func<bool> run)
    {
      string[] shown = null;
      var timer = new Timer {Interval = 50};
      timer.Tick += (sender, e) =>
      {
        // Each tick closes every open TextDialog and keeps the caption and lines of the last one.
        // Lines are split on Environment.NewLine with empty lines kept.
        foreach (var dialog in Application.OpenForms.OfType<TextDialog>().ToList())
        {
          shown = new[] {dialog.Text}.Concat(dialog.Lines.Split(new[] {Environment.NewLine}, StringSplitOptions.None)).ToArray();
          dialog.Close();
        }
      };
      timer.Start();
      try { Assert.True(run()); }
      finally { timer.Dispose(); }
      // Fails when the action returned without any TextDialog having been seen.
      Assert.NotNull(shown);
      return shown;
    }

    /// <summary>The licence checker as the program builds it, its check on a lifetime already ended.</summary>
    private static void RegisterLicenceChecker(ViewerUnderTest viewer)
    {
      var ended = Lifetimes.Define(EternalLifetime.Instance);
      ended.Terminate();
      // The main window is wrapped in a lazy value, so it is read from the viewer only when the
      // checker first asks for it.
      viewer.Container.Register(new MyLicenseCheckerComponent(ended.Lifetime, viewer.BuildApplicationDescriptor(), viewer.Get<IThreading>(),
        viewer.Get<ProductSettingsLocation>(), viewer.Get<LicenseSettingsLocation>(), viewer.Get<JetBrainsLicenseServerAccess>(),
        new JetBrains.Util.Lazy.Lazy<IMainWindow>(() => viewer.MainWindow), viewer.Get<HelpSystem>(), viewer.Get<OpensUri>()));
    }

    /// <summary>Runs the test on a viewer whose container holds a recording tracking manager.</summary>
    private static void RunTracked(Action<ViewerUnderTest, RecordingTracker> test)
    {
      var tracker = new RecordingTracker();
      // The Registering hook is static and is reset in finally, so later viewers are built without
      // this tracker.
      ViewerUnderTest.Registering = container => container.Register(tracker);
      try { ViewerUnderTest.Run(viewer => test(viewer, tracker)); }
      finally { ViewerUnderTest.Registering = null; }
    }

    [Fact]
    public void HelpOpensTheOnlineTopicOrTheOfflineHelpFileAndReportsTheTopic()
    {
      RunTracked((viewer, tracker) =>
      {
        var manager = viewer.Get<ActionManager>();
        Assert.Equal(Product + "/webhelp/Introduction.html", LastOpened(() => manager.ExecuteAction("DotTraceHelpContents")));
        // The online topic is also reported to the tracker by its keyword.
        Assert.Equal(new[] {"help Introduction"}, tracker.Reports);

        var helpFile = viewer.Get<OfflineHelp>().HelpFile;
        // An empty offline help file is enough to make the keymap topic open that file instead of
        // the online page. It is deleted afterwards, so other tests see no offline help.
        File.WriteAllText(helpFile, "");
        try { Assert.Equal(helpFile, LastOpened(() => manager.ExecuteAction("DotTraceKeymap"))); }
        finally { File.Delete(helpFile); }
        Assert.Equal("help Reference__Keyboard_Shortcuts", tracker.Reports.Last());
      });
    }

    [Fact]
    public void HelpIndexShowsTheOfflineHelpFilesIndexWithoutError()
    {
      ViewerUnderTest.Run(viewer =>
      {
        Exception logged = null;
        Action<Exception> onLogged = exception => logged = exception;
        // Any exception logged while the index opens is captured; the handler is removed in
        // finally, and a captured exception fails the test.
        Logger.ExceptionLogged += onLogged;
        try { Assert.True(viewer.Get<ActionManager>().ExecuteAction("HelpIndex")); }
        finally { Logger.ExceptionLogged -= onLogged; }
        Assert.Null(logged);
      });
    }

    [Fact]
    public void ProductHomepageAndProductPageOpenTheProductsAddressAndLogIt()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var manager = viewer.Get<ActionManager>();
        Assert.Equal(Product, LastOpened(() => manager.ExecuteAction("ProductHome")).TrimEnd('/'));
        Assert.Equal(Product, LastOpened(() => manager.ExecuteAction("ProductPage")).TrimEnd('/'));
        // Opening an address is also written to the log file.
        Assert.Contains("Open address: " + Product, File.ReadAllText(Logger.LogFile));
      });
    }

    [Fact]
    public void LicenceInformationShowsNoLicenceAndFeedbackOpensTheCheckersAddress()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var manager = viewer.Get<ActionManager>();
        // Before any licence checker is registered, ShowEnterLicense reports false.
        Assert.False(manager.ExecuteAction("ShowEnterLicense"));
        RegisterLicenceChecker(viewer);
        foreach (var id in new[] {"LicenseInformation", "ShowEnterLicense"})
          Assert.Equal(new[] {"License Information", "Performance Viewer: no licence"}, DialogOf(() => manager.ExecuteAction(id)).Take(2));
        // Feedback opens an address built with the product name escaped as a query value.
        Assert.Equal("http://www.profiler-vendor.example/feedback?product=Performance%20Viewer", LastOpened(() => manager.ExecuteAction("SubmitFeedback")));
      });
    }

    [Fact]
    public void AboutShowsTheProductsNameAndVersionAndShowLogTheLogFile()
    {
      ViewerUnderTest.Run(viewer =>
      {
        var manager = viewer.Get<ActionManager>();
        var about = DialogOf(() => manager.ExecuteAction("AboutBox"));
        // The expected version is read from the assembly of DotTraceViewHostProductInfo, so the
        // check follows whatever version that assembly carries.
        Assert.Equal(new[] {"About dotTrace Performance Viewer", "dotTrace Performance Viewer",
                            "Version " + typeof(JetBrains.dotTrace.Starter.DotTraceViewHostProductInfo).Assembly.GetName().Version,
                            "Licensed for COMMERCIAL use: no licence"}, about.Take(4));
        // A message logged just before must show up as a line in the log dialog, whose caption
        // names the log file.
        Logger.LogMessage(LoggingLevel.INFO, "a line for the log window");
        var log = DialogOf(() => manager.ExecuteAction("ShowLog"));
        Assert.Equal("Log: " + Logger.LogFile, log[0]);
        Assert.Contains(log, line => line.EndsWith("INFO a line for the log window"));
      });
    }

    [Fact]
    public void ATutorialRunOpensItsVideoAndIsReportedToTheTrackingManager()
    {
      RunTracked((viewer, tracker) =>
      {
        var tutorials = viewer.Get<ITutorialManager>();
        // Two tutorials are listed in this order; running the last one must report exactly one
        // tutorial address to the tracker.
        Assert.Equal(new[] {"Profiling .NET Applications with dotTrace Performance", "Working with Profiling Results in dotTrace Performance"},
                     tutorials.Tutorials.Select(t => t.Text));
        tutorials.RunTutorial(tutorials.Tutorials.Last());
        Assert.Equal(new[] {"tutorial http://videos.example/videocontent/working-with-profiling-results-in-dottrace-performance"}, tracker.Reports);
      });
    }
  }
}
