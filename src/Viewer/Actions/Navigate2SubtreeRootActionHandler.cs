/*
 * Moves focus to the subtree root by asking the SubtreeRootWalker for its next node from the
 * focused one. Availability comes from the base check only.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("Subtree Root", IdeaShortcuts = new[] {"Control+Home"}, VsShortcuts = new[] {"Control+Home"}, Id = 5014)]
  public class Navigate2SubtreeRootActionHandler : NavigateGroup, IExecutableAction
  {
    public Navigate2SubtreeRootActionHandler(): base(DataConstants.SubtreeRootWalker)
    {
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      var walker = GetWalker(context);
      AbstractTreeNode node = walker.GetNextNode(walker.FocusedNode);
      // The walker decides which node counts as the root; this code only moves focus when that
      // node is non-null.
      if (node != null)
        walker.FocusedNode = node;
    }
  }
}
