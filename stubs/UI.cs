// Stand-in for the UI framework pieces the program calls (JetBrains.UI.Application, .RichText, .CrossFramework,
// CommonControls): the main-window contract, rich text, colour conversion and the shared colour table.
using System.Collections.Generic;
using System.Windows.Forms;

namespace JetBrains.UI.Application
{
  public interface IMainWindow : IWin32Window
  {
  }
}

namespace JetBrains.UI.RichText
{
  public class RichText
  {
    public RichText(string text) { Text = text; }
    public RichText(string text, TextStyle style) : this(text) { Style = style; }
    public TextStyle Style { get; private set; }
    public string Text { get; private set; }
    public static implicit operator RichText(string text) { return new RichText(text); }
    public override string ToString() { return Text; }
  }
}

namespace JetBrains.UI.CrossFramework
{
  public static class ColorConversion
  {
    public static System.Windows.Media.Color ToAvalonColor(this System.Drawing.Color color)
    {
      return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
  }
}

namespace JetBrains.CommonControls
{
  /// <summary>The colours shared by the common controls, overridable by the product.</summary>
  public static class VsSpecialColorTable
  {
    public enum KnownColors { TabSelectedGradientBegin }

    public static bool OverrideUseBaseColorTable { get; set; }
    public static readonly Dictionary<KnownColors, System.Drawing.Color> ColorTable = new Dictionary<KnownColors, System.Drawing.Color>();
  }
}
