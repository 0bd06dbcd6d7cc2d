// Stand-in for the UI framework's rich text blocks and the label that shows them (JetBrains.UI.RichText,
// JetBrains.UI.Controls): a block is a list of lines; the label draws them one under another, each in the font style of
// its first part.
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.UI.RichText;

namespace JetBrains.UI.RichText
{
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
        label.Font = new Font(label.Font, line.GetFormattedParts().First().Style.FontStyle);
        Controls.Add(label);
      }
    }
  }
}
