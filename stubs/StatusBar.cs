// Stand-in for the platform's status bar (JetBrains.UI.StatusBar, its indicators and their settings, the WPF shim of
// JetBrains.UI.Avalon.Controls) and the pieces the shim is handed (popup menus and windows, hooks, theming). The status bar's
// text, emphasis and visibility are properties; the shim shows each indicator in an item of the main window's WPF status
// bar. WPF does not load under Mono, so nothing here is run there: it lets the status bar builder compile and be followed.
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.UI.PopupMenu;
using JetBrains.UI.PopupWindowManager;
using JetBrains.UI.Theming;

namespace JetBrains.UI.StatusBar
{
  public interface IStatusBar
  {
    IProperty<bool> IsVisible { get; }
    IProperty<string> Text { get; }
    IProperty<bool> IsEmphasized { get; }
    /// <summary>The indicators' contents, shown after the text.</summary>
    IList<object> Indicators { get; }
  }

  [ShellComponent]
  public class StatusBarModel : IStatusBar
  {
    public StatusBarModel()
    {
      IsVisible = new Property<bool>("IsVisible");
      Text = new Property<string>("Text", "");
      IsEmphasized = new Property<bool>("IsEmphasized");
      Indicators = new List<object>();
    }

    public IProperty<bool> IsVisible { get; private set; }
    public IProperty<string> Text { get; private set; }
    public IProperty<bool> IsEmphasized { get; private set; }
    public IList<object> Indicators { get; private set; }
  }
}

namespace JetBrains.UI.StatusBar.Indicators
{
  [SettingsKey(typeof(object), "Memory usage indicator")]
  public class MemoryUsageIndicatorSettings
  {
    [SettingsEntry(false, "Whether the status bar shows the memory in use")]
    public bool IsVisible;
  }
}

namespace JetBrains.UI.Avalon.Controls
{
  public static class AvalonStatusBarShim
  {
    /// <summary>Shows each indicator in an item of the status bar while the lifetime lasts.</summary>
    public static void SubclassAvalonStatusBar(Lifetime lifetime, System.Windows.Controls.Primitives.StatusBar statusBar, IList<object> indicators,
                                               MainWindowPopupWindowContext popupWindowContext, JetPopupMenus popupMenus, IWindowsHookManager hooks, ITheming theming)
    {
      foreach (var indicator in indicators)
      {
        var item = new System.Windows.Controls.Primitives.StatusBarItem {Content = indicator};
        lifetime.AddBracket(() => statusBar.Items.Add(item), () => statusBar.Items.Remove(item));
      }
    }
  }
}

namespace JetBrains.UI.PopupMenu
{
  [ShellComponent]
  public class JetPopupMenus { }
}

namespace JetBrains.UI.PopupWindowManager
{
  [ShellComponent]
  public class MainWindowPopupWindowContext { }
}

namespace JetBrains.UI.Theming
{
  public interface ITheming { }

  [ShellComponent]
  public class Theming : ITheming { }
}

namespace JetBrains.Application.Env.RunsProducts
{
  public static class ProductConfigurationsEx
  {
    /// <summary>Internal mode: on where the environment variable VIEWER_INTERNAL_MODE is 1.</summary>
    public static bool IsInternalMode(this ProductConfigurations configurations) { return System.Environment.GetEnvironmentVariable("VIEWER_INTERNAL_MODE") == "1"; }
  }
}
