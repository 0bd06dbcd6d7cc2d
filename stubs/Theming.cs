// Stand-in for the platform's colour themes (JetBrains.Application.UI.Components.Theming,
// JetBrains.Standalone.Shell.Components.Theming): a theme is a set of named colours; at the start every theme colour
// filler fills the current theme.
using System.Collections.Generic;
using System.Drawing;
using JetBrains.Application;
using JetBrains.Application.UI.Components.Theming;

namespace JetBrains.Application.UI.Components.Theming
{
  public class ColorTheme
  {
    public ColorTheme(string name) { Name = name; }
    public string Name { get; private set; }
    public readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>();
  }
}

namespace JetBrains.Standalone.Shell.Components.Theming
{
  public abstract class StandaloneThemeColorFiller
  {
    public abstract void FillColorTheme(ColorTheme theme);

    /// <summary>Fills the theme with the colours of the Visual Studio 2010 look.</summary>
    protected static void SetThemeVs10(ColorTheme theme)
    {
      theme.Colors["Background"] = Color.FromArgb(0x29, 0x39, 0x55);
      theme.Colors["TabSelectedGradientBegin"] = Color.FromArgb(0xFF, 0xFC, 0xF4);
      theme.Colors["TabGradientBegin"] = Color.FromArgb(0x4D, 0x60, 0x82);
      theme.Colors["ToolWindowCaptionActive"] = Color.FromArgb(0xFF, 0xE8, 0xA6);
      theme.Colors["Text"] = SystemColors.ControlText;
    }
  }

  /// <summary>The current theme, filled by every filler.</summary>
  [ShellComponent]
  public class StandaloneThemeManager
  {
    public StandaloneThemeManager(IEnumerable<StandaloneThemeColorFiller> fillers)
    {
      CurrentTheme = new ColorTheme("Default");
      foreach (var filler in fillers) filler.FillColorTheme(CurrentTheme);
    }

    public ColorTheme CurrentTheme { get; private set; }
  }
}
