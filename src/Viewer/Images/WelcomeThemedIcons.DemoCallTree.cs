/*
 * Declares a compiled icon for a sample call tree, identified by its own type, that offers one
 * theme image, "Default", loaded through Load_Default.
 */
using System.Windows;
using System.Windows.Threading;
using JetBrains.Annotations;

using JetBrains.UI.Icons;
using JetBrains.Application.Icons.CompiledIconsCs;

namespace JetBrains.dotTrace.Src.Viewer.Images
{
  public sealed partial class WelcomeThemedIcons
  {
    public sealed partial class DemoCallTree : CompiledIconCsClass
    {
      /// <summary>
      /// The identifier is built from the DemoCallTree type itself.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DemoCallTree));

      public override ThemedIconThemeImage[] GetThemeImages()
      {
        // The array holds one entry, so "Default" is the only theme image this icon offers.
        return new ThemedIconThemeImage[]
        {
          new ThemedIconThemeImage("Default", Load_Default)
        };
      }
    }
  }
}
