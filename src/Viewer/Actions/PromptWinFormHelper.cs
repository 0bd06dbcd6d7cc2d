/*
 * Builds prompt dialogs for actions. The shell injects the main window, hook manager, UI
 * application and form validators once, and this component passes them to every PromptWinForm it
 * creates. Callers then supply only the text and an optional validator.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;
using JetBrains.UI.Application;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.UI.StdApplicationUI;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [ShellComponent]
  public class PromptWinFormHelper
  {
    private readonly IMainWindow _mainWindow;
    private readonly IWindowsHookManager _hookMgr;
    private readonly IUIApplication _uiApp;
    private readonly FormValidators _validators;

    /// <summary>
    /// Every dependency is checked here, so GetForm can pass the fields on without checking them
    /// again.
    /// </summary>
    public PromptWinFormHelper([NotNull] IMainWindow mainWindow, [NotNull] IWindowsHookManager hookMgr, [NotNull] IUIApplication uiApp, [NotNull] FormValidators validators)
    {
      if (mainWindow == null)
        throw new ArgumentNullException("mainWindow");

      if (hookMgr == null)
        throw new ArgumentNullException("hookMgr");

      if (uiApp == null)
        throw new ArgumentNullException("uiApp");

      if (validators == null)
        throw new ArgumentNullException("validators");

      _mainWindow = mainWindow;
      _hookMgr = hookMgr;
      _uiApp = uiApp;
      _validators = validators;
    }

    public PromptWinForm GetForm([NotNull] string title, [NotNull] string label, [NotNull] string defaultValue, [CanBeNull] Func<string, string> validator)
    {
      // The dialog's owner is whatever TryGetActiveWindow returns at call time; validator may be
      // null, as CreateThreadTabActionHandler passes it.
      return new PromptWinForm(_mainWindow.TryGetActiveWindow(), title, label, defaultValue, validator, _hookMgr, _validators, _uiApp);
    }
  }
}
