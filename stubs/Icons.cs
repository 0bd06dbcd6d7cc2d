// Stand-in for the platform's compiled icons (JetBrains.Application.Icons.CompiledIconsCs, JetBrains.UI.Icons,
// JetBrains.Application.UI.Icons.Images): an icon class names its theme images, each loaded on demand as the image
// document it is made from; nothing is drawn from them here.
using System;

namespace JetBrains.UI.Icons
{
  public abstract class IconId { }
}

namespace JetBrains.Application.UI.Icons.Images
{
  /// <summary>An image, kept as the document it was made from.</summary>
  public sealed class TiImage
  {
    public TiImage(string document) { Document = document; }
    public string Document { get; private set; }
  }

  public static class TiImageConverter
  {
    public static TiImage FromTiSvg(string svg) { return new TiImage(svg); }
  }
}

namespace JetBrains.Application.Icons.CompiledIconsCs
{
  using JetBrains.Application.UI.Icons.Images;

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CompiledIconCsAttribute : Attribute { }

  /// <summary>The id of an icon: its icon class.</summary>
  public sealed class CompiledIconCsId : JetBrains.UI.Icons.IconId
  {
    public CompiledIconCsId(Type iconClass) { IconClass = iconClass; }
    public Type IconClass { get; private set; }
  }

  public abstract class CompiledIconCsIdOwner
  {
    public abstract ThemedIconThemeImage[] GetThemeImages();

    public sealed class ThemedIconThemeImage
    {
      public ThemedIconThemeImage(string theme, Func<TiImage> load) { Theme = theme; Load = load; }
      public string Theme { get; private set; }
      public Func<TiImage> Load { get; private set; }
    }
  }

  public abstract class CompiledIconCsClass : CompiledIconCsIdOwner { }
}
