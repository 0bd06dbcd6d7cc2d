// Stand-in for the platform's source view (JetBrains.SourceView.*, a WPF tool window in the product): the view of a
// source file read from disk, its tabs expanded to the tab size, the caret on a line; the source file the data
// context names; and the Source View tool window, which shows the source file of the data context of the focused control.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.SourceView.SourceServices.Interface;
using JetBrains.SourceView.SourceViewUI;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.Util;

namespace JetBrains.SourceView.SourceServices.Interface
{
  /// <summary>A source file and the line of interest in it (1 for the first; 0 for none).</summary>
  public interface ISourceFileProvider
  {
    FileSystemPath Filename { get; }
    int Line { get; }
  }

  public static class SourceDataConstants
  {
    public static readonly DataConstant<ISourceFileProvider> SourceFile = new DataConstant<ISourceFileProvider>("SourceFile");
  }
}

namespace JetBrains.SourceView.SourceViewUI
{
  /// <summary>The text of a source file, its tabs expanded to <see cref="TabSize"/> columns, with the line of interest
  /// selected; "No source" where there is no file.</summary>
  public class SourceCodeView : TextBox
  {
    private string[] myLines = {"No source"};
    private int myTabSize = 4;

    public SourceCodeView()
    {
      Multiline = true;
      ReadOnly = true;
      WordWrap = false;
      HideSelection = false;
      ScrollBars = ScrollBars.Both;
      Dock = DockStyle.Fill;
      Font = new Font(FontFamily.GenericMonospace, 9);
      Name = "SourceCodeView";
      ShowText();
    }

    public FileSystemPath File { get; private set; }
    public int Line { get; private set; }

    public int TabSize
    {
      get { return myTabSize; }
      set { myTabSize = value; ShowText(); }
    }

    /// <summary>Shows the file (null for none) at the line.</summary>
    public void ShowSource(FileSystemPath file, int line)
    {
      if (file == File && line == Line) return;
      File = file;
      Line = line;
      try { myLines = file == null ? new[] {"No source"} : System.IO.File.ReadAllLines(file.FullPath); }
      catch (IOException e) { myLines = new[] {"Cannot read " + file.FullPath + ": " + e.Message}; }
      catch (UnauthorizedAccessException e) { myLines = new[] {"Cannot read " + file.FullPath + ": " + e.Message}; }
      ShowText();
    }

    private void ShowText()
    {
      var lines = myLines.Select(Expand).ToArray();
      Text = string.Join(Environment.NewLine, lines);
      if (Line < 1 || Line > lines.Length) return;
      SelectionStart = lines.Take(Line - 1).Sum(l => l.Length + Environment.NewLine.Length);
      SelectionLength = lines[Line - 1].Length;
      ScrollToCaret();
    }

    private string Expand(string line)
    {
      var text = new System.Text.StringBuilder();
      foreach (var c in line)
        if (c == '\t') text.Append(' ', myTabSize - text.Length % myTabSize);
        else text.Append(c);
      return text.ToString();
    }
  }
}

namespace JetBrains.SourceView.WPF.ToolWindow
{
  [ToolWindowDescriptor(Text = "Source View")]
  public class SourceViewWindowDescriptor : ToolWindowDescriptor
  {
  }

  /// <summary>Registers the Source View window, which shows the source file of the data context of the focused control.</summary>
  [ShellComponent]
  public class SourceViewWindow
  {
    public SourceViewWindow(Lifetime lifetime, ToolWindowManager manager, SourceViewWindowDescriptor descriptor)
    {
      SourceCodeView view = null;
      manager.Register(lifetime, descriptor, windowLifetime => view = new SourceCodeView(), context =>
      {
        var source = context.GetData(SourceDataConstants.SourceFile);
        view.ShowSource(source == null ? null : source.Filename, source == null ? 0 : source.Line);
      });
    }
  }

  [UI.ActionsRevised.Action("Source View")]
  public class SourceViewWindowActionHandler : ActivateToolWindowActionHandler<SourceViewWindowDescriptor>
  {
  }
}
