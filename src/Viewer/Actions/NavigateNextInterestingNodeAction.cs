/*
 * Moves focus to the next important call, using the walker registered under InterestedNodeWalker.
 * With no Update override, the item is enabled whenever the base check passes, even if the walker
 * has no next node.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("Next &Important Call", Id = 169, VsShortcuts = new[] { "Control+Shift+Right" }, IdeaShortcuts = new[] { "Control+Shift+Right" })]
  public class NavigateNextInterestingNodeAction : NavigateGroup, IExecutableAction
  {
    public NavigateNextInterestingNodeAction()
      : base(DataConstants.InterestedNodeWalker)
    {
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ITreeNodeWalker walker = GetWalker(context);
      // A null result means the walker has no next node, and focus stays where it is.
      AbstractTreeNode node = walker.GetNextNode(walker.FocusedNode);
      if (node != null)
        walker.FocusedNode = node;
    }
  }
}
