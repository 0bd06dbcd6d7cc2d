/*
 * Tests profiling started from the viewer. Script writes an executable shell script that records
 * its argument and working directory. Configure runs a profiling action while a WinForms timer
 * watches for the visible Configurator form, records what its three text boxes showed, fills them
 * in, and presses Run or Cancel. The tests then check what the script recorded, which snapshot
 * opened where, and which profiling actions refuse to run.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>Profiling from the viewer: the configurator asks what to run, the console profiler runs it, its snapshot opens.</summary>
  public class ProfileTests
  {
    /// <summary>A script that writes its first argument and its working directory to ran.txt beside it.</summary>
    private static string Script(out string ran)
    {
      // The folder comes from a fresh Data copy, so each test gets its own ran.txt.
      var folder = Path.GetDirectoryName(OpenSnapshotTests.Data("sample.dtp"));
      ran = Path.Combine(folder, "ran.txt");
      // The space in the name means the path has to be quoted; the recorded command line is
      // expected to show it in quotes.
      var script = Path.Combine(folder, "target script.sh");
      // printf writes $1 and the output of pwd on two lines into ran.txt, and sleep 0.2 keeps the
      // script running briefly.
      File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$1\" \"$(pwd)\" > '" + ran + "'\nsleep 0.2\n");
      // The script has to be executable to run directly.
      System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
      return script;
    }

    /// <summary>Runs the action, answering the configurator it shows with the executable, arguments and working directory
    /// given, then Run (or Cancel); what the configurator showed, null if it did not show.</summary>
    private static string[] Configure(Action action, bool run, params string[] values)
    {
      // Stays null if no configurator is ever shown.
      string[] shown = null;
      // A WinForms Timer ticks on the UI thread while messages are pumped, so it can fire while
      // action() waits inside the configurator's modal loop.
      var timer = new Timer {Interval = 100};
      timer.Tick += (sender, e) =>
      {
        var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "Configurator" && f.Visible);
        // Once shown is set, later ticks do nothing, so only the first visible configurator is
        // answered.
        if (form == null || shown != null) return;
        // The search covers only the form's direct children, and Single throws if any box is
        // missing.
        var boxes = new[] {"Executable", "Arguments", "WorkingDirectory"}.Select(name => (TextBox) form.Controls.Find(name, false).Single()).ToArray();
        shown = boxes.Select(box => box.Text).ToArray();
        // Values fill the boxes in order. With fewer values the rest keep what was shown; the
        // cancel test, for example, gives only the script.
        for (var i = 0; i < values.Length; i++) boxes[i].Text = values[i];
        var button = form.Controls.OfType<Button>().Single(b => b.Text == (run ? "Run" : "Cancel"));
        // BeginInvoke posts the click, so it runs after the Tick handler returns and not inside
        // it.
        button.BeginInvoke(new Action(button.PerformClick));
      };
      timer.Start();
      try { action(); }
      finally { timer.Dispose(); }
      return shown;
    }

    [Fact]
    public void ProfileApplicationRunsTheScriptAndItsSnapshotOpensAsTemporaryThenProfileAgainOffersItsConfiguration()
    {
      string ran;
      var script = Script(out ran);
      var folder = Path.GetDirectoryName(script);
      ViewerUnderTest.Run(viewer =>
      {
        var manager = viewer.Get<ActionManager>();
        // On a fresh viewer, all three boxes start empty.
        Assert.Equal(new[] {"", "", ""}, Configure(() => manager.ExecuteAction("ProfileApplication"), true, script, "first", folder));
        ViewerUnderTest.PumpUntil(() => OpenSnapshotTests.Current(viewer) != null, 30000);
        var snapshot = OpenSnapshotTests.Current(viewer);
        Assert.True(snapshot.IsNotSaved);
        Assert.Equal(new[] {"first", folder}, File.ReadAllLines(ran));
        // The profiled snapshot is expected to carry a non-empty sequence GUID in its identity.
        Assert.NotEqual(Guid.Empty, snapshot.Environment.SnapshotIdentity.SequenceGuid);

        // Profile again: the run's configuration offered again; this viewer holds a snapshot, so the new one opens in another viewer.
        File.Delete(ran);
        // The run's command line is recorded as the quoted script path followed by its argument.
        Assert.Equal("\"" + script + "\" first", snapshot.Environment["CommandLine"]);
        // The configurator comes pre-filled with the first run's values, and "second" replaces the
        // argument.
        Assert.Equal(new[] {script, "first", folder}, Configure(() => manager.ExecuteAction("ProfileCurrentConfiguration"), true, script, "second", folder));
        var instances = viewer.Get<RemoteInstancesManager>();
        RemoteInstancesManager.RemoteInstance other = null;
        // Assigning other inside the predicate keeps the instance found. The wait lasts up to 60 s
        // for another viewer to report a SnapshotFullPath.
        ViewerUnderTest.PumpUntil(() => (other = instances.Instances.FirstOrDefault(i => i.GetValue("SnapshotFullPath") != null)) != null, 60000);
        Assert.NotNull(other);
        // The other viewer holds the new snapshot, so it is killed once found.
        System.Diagnostics.Process.GetProcessById(other.ProcessId).Kill();
        Assert.Equal(new[] {"second", folder}, File.ReadAllLines(ran));
        Assert.Same(snapshot, OpenSnapshotTests.Current(viewer));
      });
    }

    [Fact]
    public void ACancelledConfiguratorStartsNothingAndAHandWrittenSnapshotCannotBeProfiledAgainNorFiltered()
    {
      string ran;
      var script = Script(out ran);
      ViewerUnderTest.Run(viewer =>
      {
        var manager = viewer.Get<ActionManager>();
        Assert.NotNull(Configure(() => manager.ExecuteAction("ProfileStandaloneApplication"), false, script));
        // The predicate is never true, so this pumps for the full 3 s, giving a run started in
        // spite of Cancel time to write ran.txt.
        ViewerUnderTest.PumpUntil(() => false, 3000);
        Assert.False(File.Exists(ran));
        // The open snapshot is hand-written sample.dtp, which is expected to have no configuration
        // to profile again.
        Assert.False(manager.ExecuteAction("ProfileCurrentConfiguration"));
        Assert.Equal("Sample.Program.Work(int)", LineLevelFilterTests.FocusWork(viewer).ToString());
        // With Work focused, line-level profiling is still expected to refuse this snapshot.
        Assert.False(manager.ExecuteAction("LineLevelProfiling"));
      }, OpenSnapshotTests.Data("sample.dtp"));
    }
  }
}
