/*
 * Declares the three states of the close-tab icon (normal, hot and pressed) as compiled icon
 * classes backed by one generated XAML resource. Each nested class names its resource path, index
 * and icon name in its attribute, and exposes the same three values as a static IconId.
 */
using JetBrains.UI.Icons;
using JetBrains.UI.Icons.CompiledIcons;

namespace JetBrains.dotTrace.Resources
{
  public sealed class NavigationThemedIcons
  {
    [CompiledIconClass("dotTrace;component/resources/NavigationIcons/ThemedIcons.Navigation.Generated.Xaml", 2, "CloseTab")]
    public sealed class CloseTab : CompiledIconClass
    {
      /// <summary>
      /// The path, index and name here must match the attribute above, or the class and its Id will
      /// point to different icons.
      /// </summary>
      public static IconId Id = new CompiledIconId("dotTrace;component/resources/NavigationIcons/ThemedIcons.Navigation.Generated.Xaml", 2, "CloseTab");
    }

    [CompiledIconClass("dotTrace;component/resources/NavigationIcons/ThemedIcons.Navigation.Generated.Xaml", 1, "CloseTabHot")]
    public sealed class CloseTabHot : CompiledIconClass
    {
      public static IconId Id = new CompiledIconId("dotTrace;component/resources/NavigationIcons/ThemedIcons.Navigation.Generated.Xaml", 1, "CloseTabHot");
    }

    [CompiledIconClass("dotTrace;component/resources/NavigationIcons/ThemedIcons.Navigation.Generated.Xaml", 0, "CloseTabPressed")]
    public sealed class CloseTabPressed : CompiledIconClass
    {
      public static IconId Id = new CompiledIconId("dotTrace;component/resources/NavigationIcons/ThemedIcons.Navigation.Generated.Xaml", 0, "CloseTabPressed");
    }
  }
}
