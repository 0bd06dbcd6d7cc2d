/*
 * Shell component that fills every colour theme it is given with the VS10 settings through the
 * base SetThemeVs10 helper.
 */
using JetBrains.Application;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Standalone.Shell.Components.Theming;

namespace JetBrains.dotTrace.Viewer.Components
{
  [ShellComponent]
  public class CommonStandaloneThemeColorFiller : StandaloneThemeColorFiller
  {
    public override void FillColorTheme(ColorTheme theme)
    {
      SetThemeVs10(theme);
    }
  }
}
