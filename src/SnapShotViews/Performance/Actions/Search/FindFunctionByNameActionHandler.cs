/*
 * The search starts from the root above the focused node, so it needs a view with a focused node.
 * Matching uses the MyCode walker with a case-insensitive substring test on each call's name, and
 * calls whose function id is 0 are skipped.
 */
using System;
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions.Search
{
  /// <summary>Asks for a name and focuses the first call, in the active view's order, of a function whose signature holds it.</summary>
  [Action("Find Function")]
  public class FindFunctionByNameActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      return view != null && view.FocusedNode != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      string name;
      // The prompt rejects blank or whitespace-only text, and a cancelled prompt ends the action.
      using (var form = context.GetComponent<PromptWinFormHelper>().GetForm("Find Function", "Name of the function:", "", text => text.Trim().Length == 0 ? "Enter a name" : null))
      {
        if (!form.ShowDialog()) return;
        name = form.Value.Trim();
      }
      // Climbing to the root makes the search cover the whole view, not only the nodes after the
      // focus.
      var root = view.FocusedNode;
      while (root.Parent != null) root = root.Parent;
      // GetNextNode walks the nodes below the root depth first, so the root itself is never
      // tested.
      var found = TreeNodeWalkers.MyCode(view, call => call.FunctionId.Value != 0 && call.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).GetNextNode(root);
      // The focus moves only on a match; otherwise the user is told that nothing was found.
      if (found != null) view.FocusedNode = found;
      else MessageBox.ShowInfo(string.Format("No function whose signature contains '{0}' is called in this view.", name), "Find Function");
    }
  }
}
