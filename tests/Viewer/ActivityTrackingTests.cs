/*
 * Drives the viewer through its usage-feedback consent form and checks what it records locally.
 * AnswerConsent starts the viewer with a Windows Forms timer. Every 100 ms the timer finds the
 * visible consent form, numbers it through its Tag the first time it sees it, sets the chosen
 * radio button and clicks Accept or Cancel. The test body runs only once the form has shown and
 * closed. The answer is stored in the settings file between RunFirstStart and RunAgain, so consent
 * given in one start decides whether the form shows in the next. Reports reads the analytics
 * record, whose lines the tests compare against the tracking state set through the manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.Common.ActivityTracking;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.Viewer.ActivityTracking.UI;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>Usage feedback: the consent form at the first start, and the reports the local analytics record keeps.</summary>
  public class ActivityTrackingTests
  {
    /// <summary>The lines of the local analytics record.</summary>
    internal static string[] Reports()
    {
      // With no record file yet, the result is an empty array, so Assert.Empty, Where and Count
      // still work.
      return File.Exists(GoogleActivityTrackingMonitor.File) ? File.ReadAllLines(GoogleActivityTrackingMonitor.File) : new string[0];
    }

    /// <summary>Runs the viewer, answering the consent form each time it shows (true Yes, false No, null Cancel; the
    /// answer is clicked again at each tick until the form closes); how many times it showed.</summary>
    private static int AnswerConsent(bool? participate, Action<ViewerUnderTest> test, bool again = false)
    {
      int shown = 0;
      var timer = new Timer {Interval = 100};
      timer.Tick += (sender, e) =>
      {
        var form = Application.OpenForms.OfType<ProductUsageFeedbackForm>().FirstOrDefault(f => f.Visible);
        if (form == null) return;
        // The tick runs again while the same form is open, and the Tag keeps one form from being
        // counted twice. shown therefore counts distinct forms.
        if (form.Tag == null) form.Tag = ++shown;
        var radios = form.Controls.OfType<RadioButton>().ToList();
        // Radio buttons are matched by the "Yes" or "No" prefix of their text. With a null answer
        // none is touched and Cancel is clicked.
        if (participate != null) radios.First(r => r.Text.StartsWith(participate.Value ? "Yes" : "No")).Checked = true;
        var button = participate == null ? form.CancelButton : form.AcceptButton;
        // The click is queued on the form rather than made inside the tick handler.
        form.BeginInvoke(new Action(button.PerformClick));
      };
      timer.Start();
      ViewerUnderTest.Answering = true;
      Action<ViewerUnderTest> run = viewer =>
      {
        // When the answer is already stored the form never shows, shown stays 0, and the condition
        // stays false for the full 3000 ms.
        ViewerUnderTest.PumpUntil(() => shown > 0 && Application.OpenForms.OfType<ProductUsageFeedbackForm>().All(f => !f.Visible), 3000);
        test(viewer);
      };
      try
      {
        if (again) ViewerUnderTest.RunAgain(run);
        else ViewerUnderTest.RunFirstStart(run, new string[0]);
      }
      finally { timer.Dispose(); ViewerUnderTest.Answering = false; }
      // 0 when the form never showed, otherwise the number of distinct consent forms answered.
      return shown;
    }

    private static ActivityTrackingState State(ViewerUnderTest viewer)
    {
      return viewer.Get<IActivityTrackingManager>().TrackingState.Value;
    }

    [Fact]
    public void TheConsentFormShowsAtTheFirstStartAndYesIsKeptSoItDoesNotShowAgain()
    {
      // Yes gives Allowed and writes it to the settings file, so the next start shows no form.
      Assert.Equal(1, AnswerConsent(true, viewer => Assert.Equal(ActivityTrackingState.Allowed, State(viewer))));
      Assert.Contains("ActivityTrackingSettings.State=Allowed", File.ReadAllLines(SettingsStore.File));
      Assert.Equal(0, AnswerConsent(true, viewer => Assert.Equal(ActivityTrackingState.Allowed, State(viewer)), again: true));
    }

    [Fact]
    public void CancelLeavesTheChoiceOpenSoTheFormShowsAgainAtTheNextStart()
    {
      // Cancel leaves the state Unknown, so the second start shows the form again. No there gives
      // Denied, which is kept just like Allowed, so the third start shows none.
      Assert.Equal(1, AnswerConsent(null, viewer => Assert.Equal(ActivityTrackingState.Unknown, State(viewer))));
      Assert.Equal(1, AnswerConsent(false, viewer => Assert.Equal(ActivityTrackingState.Denied, State(viewer)), again: true));
      Assert.Equal(0, AnswerConsent(null, viewer => Assert.Equal(ActivityTrackingState.Denied, State(viewer)), again: true));
    }

    [Fact]
    public void WhileDeniedNothingIsReportedNorSnapshotStatisticsAndAfterYesHelpTutorialsAndActionsAre()
    {
      // While Denied, help views, actions and a snapshot open write nothing. Once Enabled, each
      // event adds one "view" line in order. Disabled stops that again, so the count stays 3.
      AnswerConsent(false, viewer =>
      {
        var manager = viewer.Get<IActivityTrackingManager>();
        manager.TrackShowHelp("Options");
        manager.RunAction("FilterZeroPercent", "True");
        Open(viewer, "navigate.dtp");
        Assert.Empty(Reports());
        manager.TrackingState.Value = ActivityTrackingState.Enabled;
        manager.TrackShowHelp("Options");
        manager.TrackShowTutorial("tutorial.html");
        manager.RunAction("FilterZeroPercent", "True");
        Assert.Equal(new[] {"view HelpSystem Options", "view BuiltInTuturial tutorial.html", "view Action FilterZeroPercent True"},
          Reports().Where(r => r.StartsWith("view")));
        manager.TrackingState.Value = ActivityTrackingState.Disabled;
        manager.RunAction("FilterZeroPercent", "False");
        Assert.Equal(3, Reports().Count(r => r.StartsWith("view")));
      });
    }
  
    [Fact]
    public void EachSnapshotOpenedAddsOneAnonymousStatisticsRecordWhileAllowed()
    {
      // The third argument starts the viewer with the state already Allowed. Opening one snapshot
      // then adds exactly one statistics line, whose JSON holds function, module and thread counts
      // but no names such as App.Program.
      ViewerUnderTest.RunFirstStart(viewer =>
      {
        Open(viewer, "navigate.dtp");
        var record = Reports().Single(r => r.StartsWith("statistics DotTrace.sn "));
        var statistics = Newtonsoft.Json.Linq.JObject.Parse(record.Substring("statistics DotTrace.sn ".Length));
        Assert.Equal(7, (int) statistics["funcs"]);
        Assert.Equal(3, (int) statistics["mods"]);
        Assert.Equal(2, (int) statistics["thrds"]);
        Assert.DoesNotContain("App.Program", record);
      }, new string[0], "ActivityTrackingSettings.State=Allowed");
    }

    private static void Open(ViewerUnderTest viewer, string name)
    {
      var path = OpenSnapshotTests.Data(name);
      // The open is queued on the viewer's threading. The wait ends once the current snapshot's
      // index file is this path.
      viewer.Get<JetBrains.Application.IThreading>().Queue("Open", () => viewer.Get<JetBrains.dotTrace.Viewer.Impl.SnapshotOpener>().Open(JetBrains.Util.FileSystemPath.Parse(path)));
      ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null && OpenSnapshotTests.Current(viewer).IndexFile.FullPath == path);
    }

    [Fact]
    public void TheOptionsDialogListsTheEnvironmentPageWithTheFeedbackPageUnderItAndNotTheDisabledUpdatesPage()
    {
      ViewerUnderTest.Run(viewer =>
      {
        string[] pages = null;
        var timer = new Timer {Interval = 100};
        // ExecuteAction returns only after the dialog closes, so the pages are read and the dialog
        // closed from this tick. The timer is disposed first so that it acts once.
        timer.Tick += (sender, e) =>
        {
          var dialog = Application.OpenForms.OfType<JetBrains.UI.Options.OptionsDialog>().FirstOrDefault();
          if (dialog == null) return;
          timer.Dispose();
          // Each top-level page becomes "Text(child,child)", so the expected single string means
          // one Environment page with one child page.
          pages = dialog.Pages.Nodes.Cast<TreeNode>().Select(n => n.Text + "(" + string.Join(",", n.Nodes.Cast<TreeNode>().Select(c => c.Text)) + ")").ToArray();
          dialog.Close();
        };
        timer.Start();
        Assert.True(viewer.Get<JetBrains.ActionManagement.ActionManager>().ExecuteAction<JetBrains.Application.UI.Options.Actions.ShowOptionsAction>());
        Assert.Equal(new[] {"Environment(dotTrace Feedback)"}, pages);
        Assert.Equal("DotTrace.View", viewer.Get<JetBrains.UI.Options.OptionsManager>().SelectedPageId);
      });
    }

    [Fact]
    public void TheUpdateCheckAtTheStartIsLogged()
    {
      var log = JetBrains.Util.Logging.Logger.LogFile;
      // Counting characters already in the log lets only text written during this run be searched.
      var before = File.Exists(log) ? File.ReadAllText(log).Length : 0;
      ViewerUnderTest.Run(viewer =>
      {
        Func<string> logged = () => File.ReadAllText(log).Substring(before);
        ViewerUnderTest.PumpUntil(() => logged().Contains("Checked for updates"));
        Assert.Contains("Checked for updates of dotTrace Performance Viewer", logged());
        Assert.Contains("no update found", logged());
      });
    }
  }
}
