namespace JetBrains.dotTrace.Src.Viewer.Images
{
  public sealed partial class WelcomeThemedIcons
  {
    public sealed partial class DemoGettingStarted : JetBrains.Application.Icons.CompiledIconsCs.CompiledIconCsClass
    {
      public override JetBrains.Application.Icons.CompiledIconsCs.CompiledIconCsIdOwner.ThemedIconThemeImage[] GetThemeImages()
      {
        return new JetBrains.Application.Icons.CompiledIconsCs.CompiledIconCsIdOwner.ThemedIconThemeImage[]
        {
          new JetBrains.Application.Icons.CompiledIconsCs.CompiledIconCsIdOwner.ThemedIconThemeImage("Default", Load_Default)
        };
      }
      #region RESHARPER GENERATED CODE ======= DO NOT EDIT! =======

      public static JetBrains.UI.Icons.IconId Id = new JetBrains.Application.Icons.CompiledIconsCs.CompiledIconCsId(typeof(WelcomeThemedIcons.DemoGettingStarted));

      #endregion
    }
  }
}
