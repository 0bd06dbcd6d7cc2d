/*
 * Actions that set the tab width of the UI manager's source code view to 1, 2 or 4. There is one
 * concrete handler per width, and each passes its width to the shared base constructor. The base
 * Update always returns false, and none of the subclasses overrides it.
 */
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.ViewingServices;

namespace JetBrains.dotTrace.Actions
{
  public abstract class SetTabSizeActionBase : IActionHandler
  {
    protected readonly int _tabSize;

    /// <summary>
    /// Internal, so only types in this assembly can derive from it with a width of their own.
    /// </summary>
    internal SetTabSizeActionBase(int tabSize)
    {
      _tabSize = tabSize;
    }

    #region Overrides of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return false;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IUIManager uiManager = Shell.Instance.GetComponent<IUIManager>();
      // Nothing changes when no source code view is open.
      if (uiManager.SourceCodeView != null)
        uiManager.SourceCodeView.TabSize = _tabSize;
    }

    #endregion
  }

  [ActionHandler]
  public class SetTabSize1ActionHandler : SetTabSizeActionBase
  {
    public SetTabSize1ActionHandler() : base(1)
    {
    }
  }

  [ActionHandler]
  public class SetTabSize2ActionHandler : SetTabSizeActionBase
  {
    public SetTabSize2ActionHandler() : base(2)
    {
    }
  }

  [ActionHandler]
  public class SetTabSize4ActionHandler : SetTabSizeActionBase
  {
    public SetTabSize4ActionHandler() : base(4)
    {
    }
  }
}
