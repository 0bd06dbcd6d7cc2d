using System.Diagnostics.CodeAnalysis;
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.UI.Icons;

namespace JetBrains.dotTrace.Src.Viewer.Images
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  public sealed partial class WelcomeThemedIcons
  {
    /// <summary>The images of the welcome icons are not in the source: each is a blank 16 by 16 placeholder.</summary>
    private const string cBlank = "<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 16 16' width='16' height='16'/>";

    public sealed partial class DemoCallTree
    {
      public TiImage Load_Default() { return TiImageConverter.FromTiSvg(cBlank); }
    }

    public sealed partial class DemoGettingStarted
    {
      public TiImage Load_Default() { return TiImageConverter.FromTiSvg(cBlank); }
    }

    [CompiledIconCs]
    public sealed class Logo : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Logo));

      public override ThemedIconThemeImage[] GetThemeImages() { return new[] {new ThemedIconThemeImage("Default", Load_Default)}; }

      public TiImage Load_Default() { return TiImageConverter.FromTiSvg(cBlank); }
    }
  }
}
