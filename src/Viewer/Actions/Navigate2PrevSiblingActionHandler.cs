/*
 * Moves focus to the previous sibling, using the same SiblingWalker key as the next-sibling
 * action. Availability comes from the base check only.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("Previous Sibling", Id = 9464, IdeaShortcuts = new[] {"Control+Up"}, VsShortcuts = new[] {"Control+Up"})]
  public class Navigate2PrevSiblingActionHandler : NavigateGroup, IExecutableAction
  {
    public Navigate2PrevSiblingActionHandler(): base(DataConstants.SiblingWalker)
    {
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      var walker = GetWalker(context);
      AbstractTreeNode node = walker.GetPreviousNode(walker.FocusedNode);
      // A null result, meaning no earlier sibling, leaves focus unchanged.
      if (node != null)
        walker.FocusedNode = node;
    }
  }
}
