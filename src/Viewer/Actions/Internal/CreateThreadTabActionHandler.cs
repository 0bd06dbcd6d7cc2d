/*
 * Provides an internal action that opens a call-tree tab for one thread. Execute prompts for a
 * thread id through PromptWinFormHelper. It parses the answer as an unsigned integer and asks the
 * snapshot's ITabRootBuilder for a thread tab root. PerformanceTabTracker then creates the tab
 * from that root. Update only requires a snapshot in the context.
 */
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.dotTrace.Viewer.Actions;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
  [Action("Create Thread Tab", Id = 6490)]
  [InternalAction]
  public class CreateThreadTabActionHandler : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      PromptWinFormHelper helper = context.GetComponent<PromptWinFormHelper>();
      // No validator is passed, so any text is accepted by the dialog and filtering happens only
      // in the parse below.
      PromptWinForm form = helper.GetForm("Enter thread", "Enter thread Id:", "-1", null);
      if (form.ShowDialog()) {
        uint threadId;
        // TryParse rejects the default "-1", negative or non-numeric text, and values above
        // 4294967295; in those cases nothing is created. Example: "1234" gives
        // BuildThreadTabRoot(1234).
        if (uint.TryParse(form.Value, out threadId)) {
          // The snapshot is read again after the dialog closes, and Update has already required it
          // to be non-null.
          PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
          PerformanceTabTracker tabTracker = snapshot.ComponentContainer.GetComponent<PerformanceTabTracker>();
          ITabRootBuilder rootBuilder = snapshot.ComponentContainer.GetComponent<ITabRootBuilder>();
          ITabRoot tabRoot = rootBuilder.BuildThreadTabRoot(threadId);
          if (tabRoot == null) {
            MessageBox.ShowInfo("There is no thread " + threadId + " in the snapshot.", "Create Thread Tab");
            return;
          }
          tabTracker.CreateTab(tabRoot, SnapShotViews.Model.ViewType.CallTree, true, true);
        }
      }
    }
  }
}
