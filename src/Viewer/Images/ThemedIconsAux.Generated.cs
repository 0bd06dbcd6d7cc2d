/*
 * Identifiers for the viewer's auxiliary icons. Each nested sealed class carries an attribute and
 * a static Id, and both name the same compiled XAML resource, the same index and the same icon
 * name. Code refers to an icon through its Id field, e.g. AuxThemedIcons.OpenSnapshot.Id. The nine
 * classes use indices 0 to 8, each exactly once.
 */
using JetBrains.UI.Icons;
using JetBrains.UI.Icons.CompiledIcons;


namespace JetBrains.dotTrace.Src.Viewer.Images {
  /// <summary>
  /// Only a container: the icons are reached through its nested classes, never through an instance
  /// of it.
  /// </summary>
  public sealed class AuxThemedIcons {
    /// <summary>
    /// The attribute and the Id below repeat the resource path, index 3 and name. If one of the
    /// three changes, the other must change with it.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 3, @"CompareSnapshots")]
    public sealed class CompareSnapshots : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      /// <summary>
      /// Built once when the class is first used; other code passes this value wherever an icon is
      /// asked for.
      /// </summary>
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 3, @"CompareSnapshots");
    }

    /// <summary>
    /// Same pattern at index 7, the same resource path shared by every class here.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 7, @"FontDialogHS")]
    public sealed class FontDialogHS : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 7, @"FontDialogHS");
    }

    /// <summary>
    /// Index 8, the highest index used in this resource.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 8, @"HomeHS")]
    public sealed class HomeHS : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 8, @"HomeHS");
    }

    /// <summary>
    /// Classes are listed by name, not by index: this one is index 2.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 2, @"OpenFunctionInNewTab")]
    public sealed class OpenFunctionInNewTab : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 2, @"OpenFunctionInNewTab");
    }

    /// <summary>
    /// Index 0, the lowest index in this resource.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 0, @"OpenSnapshot")]
    public sealed class OpenSnapshot : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 0, @"OpenSnapshot");
    }

    /// <summary>
    /// Index 4; the attribute and the Id must match.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 4, @"PanePreviewToggle")]
    public sealed class PanePreviewToggle : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 4, @"PanePreviewToggle");
    }

    /// <summary>
    /// Index 1.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 1, @"SaveSnapshot")]
    public sealed class SaveSnapshot : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 1, @"SaveSnapshot");
    }

    /// <summary>
    /// Index 6.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 6, @"ShowHideZeroPercent")]
    public sealed class ShowHideZeroPercent : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 6, @"ShowHideZeroPercent");
    }

    /// <summary>
    /// Index 5. A new icon needs its own nested class with an unused index and a matching attribute
    /// and Id.
    /// </summary>
    [CompiledIconClass("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 5, @"Studio")]
    public sealed class Studio : JetBrains.UI.Icons.CompiledIcons.CompiledIconClass {
      public static IconId Id = new JetBrains.UI.Icons.CompiledIcons.CompiledIconId("dotTrace;component/src/Viewer/Images/AuxImages/ThemedIcons.Aux.Generated.Xaml", 5, @"Studio");
    }
  }
}
