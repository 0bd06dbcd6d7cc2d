/*
 * Connects the shell's abstract status bar to the WPF status bar hosted by the standalone main
 * window. It first writes the memory-usage indicator's visibility into the application-wide
 * settings, switching it on only in internal mode. Then, for each non-null status bar the main
 * form publishes, it attaches the shell indicators and makes the status bar visible. It also
 * copies status text and emphasis into a TextBlock and places that TextBlock in the form's text
 * item. Everything done for a bar is bound to the lifetime the callback receives.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Env;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Settings;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.DataFlow;
using JetBrains.dotTrace.UI;
using JetBrains.UI.PopupMenu;
using JetBrains.UI.PopupWindowManager;
using JetBrains.UI.Avalon.Controls;
using JetBrains.UI.StatusBar;
using JetBrains.UI.StatusBar.Indicators;
using JetBrains.UI.Theming;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent(ProgramConfigurations.STANDALONE)]
  public class StatusBarBuilder
  {
    public StatusBarBuilder(Lifetime lifetime, ProductConfigurations productConfigurations, IWinFormsMainWindow mainWindow, IStatusBar statusBar, MainWindowPopupWindowContext mainWindowPopupWindowContext, JetPopupMenus jetPopupMenus, IWindowsHookManager windowsHookManager, SettingsStore settingsStore, ITheming theming)
    {
      var settings = settingsStore.BindToContextTransient(ContextRange.ApplicationWide);
      // This runs on every construction, so the stored value always reflects the current mode.
      settings.SetValue((MemoryUsageIndicatorSettings s) => s.IsVisible, productConfigurations.IsInternalMode(), null);

      var statusText = new TextBlock();
      // The cast requires the main window to be MainForm; any other IWinFormsMainWindow makes it
      // throw InvalidCastException.
      var mainForm = (Impl.MainForm) mainWindow;

      // Each callback gets its own lifetime lt, and every subscription and bracket below is tied
      // to it rather than to the outer lifetime.
      mainForm.StatusBar.ForEachValue_NotNull(lifetime, (lt, sb) =>
        {
          AvalonStatusBarShim.SubclassAvalonStatusBar(lt, sb, statusBar.Indicators, mainWindowPopupWindowContext, jetPopupMenus, windowsHookManager, theming);
          statusBar.IsVisible.SetValue(lt, true);
          // Advise_HasNew reacts only to changes that carry a new value, writing the text or the
          // weight into the single TextBlock shared by all callbacks.
          statusBar.Text.Change.Advise_HasNew(lt, args => statusText.Text = args.New);
          statusBar.IsEmphasized.Change.Advise_HasNew(lt, args => statusText.FontWeight = args.New ? FontWeights.Bold : FontWeights.Normal);
          // The bracket puts the TextBlock into the text item now and resets the item's content to
          // an empty string when lt ends.
          lt.AddBracket(() => mainForm.StatusBarTextItem.Content = statusText, () => mainForm.StatusBarTextItem.Content = String.Empty);
        }); 
    }
  }
}
