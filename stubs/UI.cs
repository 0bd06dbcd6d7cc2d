// Stand-in for the UI framework pieces the program calls (JetBrains.UI.Application, .RichText, .CrossFramework,
// CommonControls): the main-window contract, rich text, colour conversion and the shared colour table.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace JetBrains.UI.Application
{
  public interface IMainWindow : IWin32Window
  {
  }
}

namespace JetBrains.UI.RichText
{
  /// <summary>Text whose parts each have a style of their own.</summary>
  public class RichText
  {
    private readonly List<RichString> myParts = new List<RichString>();

    public RichText(string text) : this(text, new TextStyle(System.Drawing.FontStyle.Regular)) { }

    public RichText(string text, TextStyle style) { Add(text, style); }

    public string Text { get { return string.Concat(myParts.Select(part => part.Text)); } }

    public RichText Add(RichText other)
    {
      foreach (var part in other.myParts) Add(part.Text, part.Style);
      return this;
    }

    private void Add(string text, TextStyle style)
    {
      myParts.Add(new RichString(text, Text.Length, style));
    }

    /// <summary>The parts, each with its offset in the text and its style.</summary>
    public IEnumerable<RichString> GetFormattedParts() { return myParts; }

    public static RichText operator +(RichText left, RichText right)
    {
      var result = new RichText("");
      if (left != null) result.Add(left);
      return right == null ? result : result.Add(right);
    }

    public static implicit operator RichText(string text) { return new RichText(text); }
    public static explicit operator string(RichText text) { return text == null ? null : text.Text; }
    public override string ToString() { return Text; }
  }

  public sealed class RichString
  {
    public RichString(string text, int offset, TextStyle style) { Text = text; Offset = offset; Style = style; }
    public string Text { get; private set; }
    public int Offset { get; private set; }
    public int Length { get { return Text.Length; } }
    public TextStyle Style { get; private set; }
  }

  public sealed class TextStyle
  {
    public TextStyle(System.Drawing.FontStyle fontStyle) : this(fontStyle, System.Drawing.SystemColors.WindowText) { }
    public TextStyle(System.Drawing.FontStyle fontStyle, System.Drawing.Color foregroundColor) { FontStyle = fontStyle; ForegroundColor = foregroundColor; }
    public System.Drawing.FontStyle FontStyle { get; private set; }
    public System.Drawing.Color ForegroundColor { get; private set; }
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
