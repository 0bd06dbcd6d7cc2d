/*
 * Turns off compiler warning 1591, which reports public members without XML documentation
 * comments.
 */
#pragma warning disable 1591
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  /// <summary>
  /// Moves focus to the previous own-code call, as given by the walker registered under
  /// UnfilteredNodeWalker. Its Update also checks that such a node exists.
  /// </summary>
  [JetBrains.Application.UI.ActionsRevised.Menu.Action("&Previous My Code Call", Id = 4098, IdeaShortcuts = new string[]{"Control+Left"}, VsShortcuts = new string[]{"Control+Left"})]
  public class NavigatePrevUnfilteredNodeAction : NavigateGroup, IExecutableAction
  {
    public NavigatePrevUnfilteredNodeAction()
      : base(DataConstants.UnfilteredNodeWalker)
    {
    }

    // The walker is dereferenced only after CheckCondition has guaranteed it and its focused node
    // are non-null.
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      ITreeNodeWalker walker = this.GetWalker(context);
      if (this.CheckCondition(context))
        return walker.GetPreviousNode(walker.FocusedNode) != null;
      return false;
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      ITreeNodeWalker walker = this.GetWalker(context);
      // Execute computes the previous node again instead of relying on Update; a null result means
      // focus does not move.
      AbstractTreeNode previousNode = walker.GetPreviousNode(walker.FocusedNode);
      if (previousNode == null)
        return;
      walker.FocusedNode = previousNode;
    }
  }
}
