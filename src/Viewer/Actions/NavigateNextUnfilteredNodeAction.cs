/*
 * Moves focus to the next own-code call, using the walker registered under UnfilteredNodeWalker.
 * Availability comes from the base CheckCondition alone, so the item can be enabled at the last
 * such call.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("&Next My Code Call", Id = 167, IdeaShortcuts = new string[]{"Control+Right"}, VsShortcuts = new string[]{"Control+Right"})]
  public class NavigateNextUnfilteredNodeAction : NavigateGroup, IExecutableAction
  {
    public NavigateNextUnfilteredNodeAction()
      : base(DataConstants.UnfilteredNodeWalker)
    {
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      ITreeNodeWalker walker = this.GetWalker(context);
      AbstractTreeNode nextNode = walker.GetNextNode(walker.FocusedNode);
      // When no next node exists, Execute returns without touching focus.
      if (nextNode == null)
        return;
      walker.FocusedNode = nextNode;
    }
  }
}
