// Stand-in for the UI framework's rich text blocks and the label that shows them (JetBrains.UI.RichText,
// JetBrains.UI.Controls): a block is a list of lines, each with its font style; the label draws them one under another.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.UI.RichText;

namespace JetBrains.UI.RichText
{
  public class TextStyle
  {
    public TextStyle(FontStyle fontStyle) { FontStyle = fontStyle; }
    public FontStyle FontStyle { get; private set; }
  }

  public class RichTextBlock
  {
    public readonly List<RichText> Lines = new List<RichText>();
    public void Add(RichText line) { Lines.Add(line); }
  }
}

namespace JetBrains.UI.Controls
{
  public class RichTextLabel : FlowLayoutPanel
  {
    public RichTextLabel(RichTextBlock block, IUIApplication uiApplication)
    {
      Dock = DockStyle.Fill;
      FlowDirection = FlowDirection.TopDown;
      WrapContents = false;
      AutoScroll = true;
      foreach (var line in block.Lines)
      {
        var label = new Label {Text = line.Text, AutoSize = true, MaximumSize = new Size(700, 0)};
        if (line.Style != null) label.Font = new Font(label.Font, line.Style.FontStyle);
        Controls.Add(label);
      }
    }
  }
}
