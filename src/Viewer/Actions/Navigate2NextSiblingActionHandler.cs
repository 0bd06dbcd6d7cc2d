/*
 * Moves focus to the next sibling, using the walker registered under SiblingWalker. Availability
 * comes from the base check only, so Execute must handle the case where there is no next sibling.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("Next Sibling", Id = 5570, IdeaShortcuts = new[] {"Control+Down"}, VsShortcuts = new[] {"Control+Down"})]
  public class Navigate2NextSiblingActionHandler : NavigateGroup, IExecutableAction
  {
    public Navigate2NextSiblingActionHandler() : base(DataConstants.SiblingWalker)
    {
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      var walker = GetWalker(context);
      AbstractTreeNode node = walker.GetNextNode(walker.FocusedNode);
      // Assigning FocusedNode only for a non-null result keeps the current focus when there is no
      // next sibling.
      if (node != null)
        walker.FocusedNode = node;
    }
  }
}
