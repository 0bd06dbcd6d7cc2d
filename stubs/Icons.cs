// Stand-in for the platform's compiled icons (JetBrains.Application.Icons.CompiledIconsCs, JetBrains.UI.Icons,
// JetBrains.Application.UI.Icons.Images): icon classes named by an action's Icon, their ids and theme images;
// an image is the bitmap the icon's SVG carries as a base64 data URI.
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;

namespace JetBrains.UI.Icons
{
  public abstract class IconId { }

  public sealed class ThemedIconThemeImage
  {
    public ThemedIconThemeImage(string theme, Func<JetBrains.Application.UI.Icons.Images.TiImage> load) { Theme = theme; Load = load; }
    public string Theme { get; private set; }
    public Func<JetBrains.Application.UI.Icons.Images.TiImage> Load { get; private set; }
  }
}

namespace JetBrains.Application.Icons.CompiledIconsCs
{
  [AttributeUsage(AttributeTargets.Class)]
  public class CompiledIconCsAttribute : Attribute { }

  public abstract class CompiledIconCsClass
  {
    public abstract JetBrains.UI.Icons.ThemedIconThemeImage[] GetThemeImages();
  }

  public sealed class CompiledIconCsId : JetBrains.UI.Icons.IconId
  {
    public CompiledIconCsId(Type type) { Type = type; }
    public Type Type { get; private set; }
  }
}

namespace JetBrains.Application.UI.Icons.Images
{
  public sealed class TiImage
  {
    public TiImage(Bitmap bitmap) { Bitmap = bitmap; }
    public Bitmap Bitmap { get; private set; }
  }

  public static class TiImageConverter
  {
    /// <summary>The bitmap of the SVG's image element (a base64 data URI).</summary>
    public static TiImage FromTiSvg(string svg)
    {
      var data = Regex.Match(svg, "base64,([^'\"]*)").Groups[1].Value;
      return new TiImage(new Bitmap(new MemoryStream(Convert.FromBase64String(data))));
    }
  }
}
