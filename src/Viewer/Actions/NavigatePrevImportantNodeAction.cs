/*
 * Moves focus to the previous important call, as given by the walker registered under
 * InterestedNodeWalker. Update disables the item when that walker has no earlier node.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [JetBrains.Application.UI.ActionsRevised.Menu.Action("Previous I&mportant Call", Id = 1460, IdeaShortcuts = new string[]{"Control+Shift+Left"}, VsShortcuts = new string[]{"Control+Shift+Left"})]
  public class NavigatePrevImportantNodeAction : NavigateGroup, IExecutableAction
  {
    public NavigatePrevImportantNodeAction()
      : base(DataConstants.InterestedNodeWalker)
    {
    }

    // The walker is fetched before the check, but it is only dereferenced after CheckCondition has
    // proved it and its focused node non-null.
    public override bool Update(IDataContext context, ActionPresentation presentation, JetBrains.Application.UI.Actions.DelegateUpdate nextUpdate)
    {
      ITreeNodeWalker walker = this.GetWalker(context);
      if (this.CheckCondition(context))
        return walker.GetPreviousNode(walker.FocusedNode) != null;
      return false;
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      ITreeNodeWalker walker = this.GetWalker(context);
      AbstractTreeNode previousNode = walker.GetPreviousNode(walker.FocusedNode);
      // Execute asks the walker again because Update's answer is not kept. A null result leaves
      // focus unchanged.
      if (previousNode == null)
        return;
      walker.FocusedNode = previousNode;
    }
  }
}
