/*
 * Shell component that selects the Idea shortcut scheme during Init and registers itself as an
 * application-wide Windows Forms message filter. Each message then passes through that scheme's
 * shortcut manager before normal dispatch. The filter stays registered until the component's
 * disposables are disposed.
 */
using System.Windows.Forms;

using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.ComponentModel;

namespace JetBrains.dotTrace.Impl
{
  [ShellComponentImplementation(ProgramConfigurations.ULTIMATE)]
  class DotTraceActionManager : ActionManagerBase, IMessageFilter
  {
    #region Implementation of IMessageFilter
    public bool PreFilterMessage(ref Message m)
    {
      ShortcutManager manager = GetShortcutManager(ShortcutScheme.Idea);
      if (manager != null)
      {
        bool result = false;
        // The ref message is copied because a lambda cannot capture a ref parameter, and the copy
        // is written back so changes made by the shortcut manager reach the caller. If the
        // reentrancy guard does not run the lambda, result stays false and the message is
        // dispatched as usual.
        var mCopy = m;
        Shell.Instance.Invocator.ReentrancyGuard.TryExecute("ProcessMessage",
          () => result = manager.ProcessMessage(ref mCopy));
        m = mCopy;
        return result;
      }
      return false;
    }
    #endregion

    protected override void Init()
    {
      base.Init();
      SelectShortcutScheme(ShortcutScheme.Idea);
      Disposables.AddBracket(
        () => Application.AddMessageFilter(this),
        () => Application.RemoveMessageFilter(this));
    }
  }
}
