/*
 * Drives the viewer's File commands end to end on a running viewer and answers the modal dialogs
 * they raise. Each test presses keys or executes an action, and AnswerWhile is the shared core. It
 * polls the open modal forms on a timer and records each one's title or message-box text. It then
 * clicks a button chosen from a queue of answers while the action runs on the same UI thread. The
 * tests check the recorded dialogs, the current snapshot, files written to disk, and whether the
 * call tree control is present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.Components;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.Viewer.Impl;
using JetBrains.ActionManagement;
using Xunit;

namespace Tests.Viewer
{
  /// <summary>The File commands: Open (Control+O), Export (Control+S), and Close Snapshot.</summary>
  public class FileCommandTests
  {
    /// <summary>
    /// Every test here reads the open snapshot through OpenSnapshotTests.Current; after a cancelled
    /// open or a close it is expected to be null.
    /// </summary>
    private static PerformanceSnapshot Current(ViewerUnderTest viewer) { return OpenSnapshotTests.Current(viewer); }

    /// <summary>Runs the action, answering each dialog it shows: an open or save dialog with the next path (null cancels
    /// it), any other form by the button of the next text; the titles and messages shown, in order.</summary>
    internal static List<string> AnswerWhile(Action action, params string[] answers)
    {
      // Mono's file dialogs start in the desktop folder and refuse every name where it does not exist.
      System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
      // Titles or message texts, in the order the forms were first seen; this list is what the
      // caller gets back.
      var shown = new List<string>();
      // HashSet.Add returns false for a form seen before, so each form is handled only once even
      // though it stays visible across ticks until its deferred click takes effect.
      var answered = new HashSet<Form>();
      // Answers are used one per dialog, in the order the dialogs appear. Once the queue is empty,
      // each further dialog gets null, which cancels a file dialog or clicks the first button of
      // any other form.
      var next = new Queue<string>(answers);
      // A Windows Forms timer ticks on the UI thread, so it keeps firing while the action's own
      // modal loop pumps messages.
      var timer = new Timer {Interval = 100};
      timer.Tick += (sender, e) =>
      {
        // The Where marks forms as answered as a side effect, and ToList runs it exactly once over
        // the forms open at that tick.
        foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && answered.Add(f)).ToList())
        {
          var answer = next.Count > 0 ? next.Dequeue() : null;
          var buttons = form.Controls.OfType<Button>().ToList();
          // A message box records its message, read by reflection from the private msgbox_text
          // field, rather than its window title.
          if (form.GetType().Name == "MessageBoxForm")
            shown.Add((string) form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form));
          else shown.Add(form.Text);
          // For a file dialog, the path is typed into the second ComboBox of exactly that type
          // (subclasses are excluded). The button is then chosen by the dialog's title: Open for
          // an Open dialog, Save otherwise, or Cancel when the answer is null.
          if (form.GetType().Name == "DialogForm")
          {
            if (answer != null) form.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = answer;
            Click(buttons.First(b => b.Text == (answer == null ? "Cancel" : form.Text == "Open" ? "Open" : "Save")));
          }
          else Click(buttons.FirstOrDefault(b => b.Text == answer) ?? buttons.First());
        }
      };
      timer.Start();
      // The Answering flag is raised for the whole action; the finally block lowers it and
      // disposes the timer even when the action throws.
      ViewerUnderTest.Answering = true;
      try { action(); }
      finally { timer.Dispose(); ViewerUnderTest.Answering = false; }
      // An action that shows no dialog yields an empty list, which the invalid-snapshot and plain
      // close tests assert.
      return shown;
    }

    /// <summary>Clicks once the timer's tick is done, so that a dialog the click shows is answered too.</summary>
    private static void Click(Button button)
    {
      button.BeginInvoke(new Action(button.PerformClick));
    }

    private static void Press(ViewerUnderTest viewer, params string[] keys)
    {
      XInput.Press(viewer.MainWindow, keys);
      // The condition never holds, so this just pumps messages until the 300 limit runs out,
      // giving the key events time to be handled.
      ViewerUnderTest.PumpUntil(() => false, 300);
    }

    private static bool TreeShown(ViewerUnderTest viewer)
    {
      // Searches all nested controls for one named CallTree; finding it means a snapshot is being
      // displayed.
      return viewer.MainWindow.Controls.Find("CallTree", true).Any();
    }

    [Fact]
    public void ControlOOpensTheChosenSnapshotAndACancelledDialogOpensNothing()
    {
      var path = OpenSnapshotTests.Data("sample.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        // The null answer cancels the Open dialog; its title is still recorded, and no snapshot
        // becomes current.
        Assert.Equal(new[] {"Open"}, AnswerWhile(() => Press(viewer, "Control_L", "o"), new string[] {null}));
        Assert.Null(Current(viewer));
        Assert.Equal(new[] {"Open"}, AnswerWhile(() => Press(viewer, "Control_L", "o"), path));
        Assert.Equal(path, Current(viewer).IndexFile.FullPath);
        Assert.True(TreeShown(viewer));
      });
    }

    [Fact]
    public void ControlSExportsTheSnapshotToANewFileThatOpensAgain()
    {
      var path = OpenSnapshotTests.Data("sample.dtp");
      var export = Path.Combine(Path.GetDirectoryName(path), "export.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        // Run was given the sample path, so the viewer opens it at start; the keys are pressed
        // only once it has loaded.
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        Assert.Equal(new[] {"Save snapshot"}, AnswerWhile(() => Press(viewer, "Control_L", "s"), export));
        Assert.True(File.Exists(export));
        // After the export, the snapshot's last saved location is the new file.
        Assert.Equal(export, Current(viewer).LastSavedLocation.Value.FullPath);
        // Closes through the snapshot manager directly rather than through the Close Snapshot
        // action.
        viewer.Get<ISnapshotManager>().Close();
        AnswerWhile(() => Press(viewer, "Control_L", "o"), export);
        Assert.Equal(export, Current(viewer).IndexFile.FullPath);
        // The exported file has to load back with its thread roots intact.
        Assert.Equal(new[] {"Main thread", "Worker"}, Current(viewer).Root.Children.Select(t => t.Name));
      }, path);
    }

    [Fact]
    public void SaveSnapshotAsksWhereToSaveATemporarySnapshotAndTheTitleFollows()
    {
      var path = OpenSnapshotTests.Data("sample.dtp");
      var saved = Path.Combine(Path.GetDirectoryName(path), "saved.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        var manager = viewer.Get<ActionManager>();
        Assert.Equal(new[] {"Save snapshot"}, AnswerWhile(() => manager.ExecuteAction("SaveSnapshot"), saved));
        Assert.True(File.Exists(saved));
        // Once saved, the window title becomes the new file name followed by the product name.
        Assert.Equal("saved.dtp - " + viewer.BuildApplicationDescriptor().ProductName, viewer.MainWindow.Text);
        // A second SaveSnapshot is expected to report false once the snapshot has been saved.
        Assert.False(manager.ExecuteAction("SaveSnapshot"));
      }, path, "/temporary");
    }

    [Fact]
    public void SaveSnapshotCopyWritesASavedSnapshotToTheChosenFile()
    {
      var path = OpenSnapshotTests.Data("sample.dtp");
      var copy = Path.Combine(Path.GetDirectoryName(path), "copy.dtp");
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        Assert.Equal(new[] {"Save snapshot"}, AnswerWhile(() => viewer.Get<ActionManager>().ExecuteAction("SaveSnapshotCopy"), copy));
        // The copy is loaded straight from disk with PerformanceSnapshot.Load, not through the
        // viewer, to show that the written file is complete.
        Assert.Equal(new[] {"Main thread", "Worker"}, PerformanceSnapshot.Load(JetBrains.Util.FileSystemPath.Parse(copy), false).Root.Children.Select(t => t.Name));
      }, path);
    }

    [Fact]
    public void AnInvalidSnapshotCannotBeExported()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        // Precondition: the snapshot's structure validator must report it invalid.
        Assert.False(Current(viewer).ComponentContainer.GetComponent<ISnapshotStructureValidator>().IsSnapshotValid);
        // Control+S on an invalid snapshot must show no dialog at all.
        Assert.Empty(AnswerWhile(() => Press(viewer, "Control_L", "s")));
      }, OpenSnapshotTests.Data("invalid.dtp"));
    }

    [Fact]
    public void CloseSnapshotEmptiesTheWindow()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        // Opened without "/temporary", the snapshot closes without any prompt.
        Assert.Empty(AnswerWhile(() => viewer.Get<ActionManager>().ExecuteAction("CloseSnapshot")));
        Assert.Null(Current(viewer));
        Assert.False(TreeShown(viewer));
      }, OpenSnapshotTests.Data("sample.dtp"));
    }

    [Fact]
    public void CloseSnapshotAsksToSaveAnUnsavedSnapshotAndACancelKeepsIt()
    {
      ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        var manager = viewer.Get<ActionManager>();
        // Answering Cancel keeps the snapshot and its tree; answering No on the second prompt
        // closes it without saving.
        Assert.Equal(new[] {"Save current snapshot?"}, AnswerWhile(() => manager.ExecuteAction("CloseSnapshot"), "Cancel"));
        Assert.True(TreeShown(viewer));
        Assert.Equal(new[] {"Save current snapshot?"}, AnswerWhile(() => manager.ExecuteAction("CloseSnapshot"), "No"));
        Assert.Null(Current(viewer));
      }, OpenSnapshotTests.Data("sample.dtp"), "/temporary");
    }
  

    [Fact]
    public void AltF4AsksToExportAndToSaveAnUnsavedSnapshotThenClosesTheViewer()
    {
      var path = Path.ChangeExtension(OpenSnapshotTests.Data("sample.dtp"), ".tmp");
      // The test works on a .tmp copy of the sample; File.Copy throws if that file is left over
      // from an earlier run.
      File.Copy(Path.ChangeExtension(path, ".dtp"), path);
      var closedByTest = false;
      // If the viewer is still open after 15000, the fallback closes the main window itself and
      // sets closedByTest, so a failing Alt+F4 ends the test instead of hanging it.
      var fallback = new Timer {Interval = 15000};
      // AnswerWhile wraps the whole Run because the exit dialogs appear while the viewer shuts
      // down, after the body has returned. Run returns once the main window closes.
      var shown = AnswerWhile(() => ViewerUnderTest.Run(viewer =>
      {
        ViewerUnderTest.PumpUntil(() => Current(viewer) != null);
        viewer.LeaveOpen = true;
        XInput.Post(viewer.MainWindow, "Alt_L", "F4");
        fallback.Tick += (sender, e) => { fallback.Stop(); closedByTest = true; viewer.MainWindow.Close(); };
        fallback.Start();
      }, path, "/temporary"), "OK", "No");
      fallback.Dispose();
      Assert.False(closedByTest, "Alt+F4 left the viewer open");
      Assert.Equal(new[] {"Snapshot Export On Exit", "Save current snapshot?"}, shown);
    }
  }
}
