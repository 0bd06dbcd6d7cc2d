/*
 * Asks the user for a thread id and opens a performance tab for that thread in the snapshot taken
 * from the data context.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.UI.Application;
using JetBrains.UI.CommonDialogs;
using DataConstants = JetBrains.dotTrace.SnapShotApi.Performance.DataConstants;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class CreateThreadTabActionHandler : IActionHandler
  {
    public bool Update(
      IDataContext context,
      ActionPresentation presentation,
      DelegateUpdate nextUpdate)
    {
      // Enabled only while the data context carries a snapshot.
      return context.GetData<ISnapshot>(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      PromptWinFormHelper promptHelper = context.GetComponent<PromptWinFormHelper>();
      // The prompt starts with "-1", which uint.TryParse rejects, so confirming the default text
      // does nothing.
      PromptWinForm form = promptHelper.GetForm("Enter thread", "Enter thread Id:", "-1", null);
      if (!form.ShowDialog())
        return;
      uint threadId;
      // A cancelled dialog, or text that is not an unsigned integer (negative, empty, too large),
      // ends the action without a message.
      if (!uint.TryParse(form.Value, out threadId))
        return;
      ISnapshot snapshot = context.GetData<ISnapshot>(DataConstants.Snapshot);
      // The tab manager comes from the snapshot's own component container, not from the data
      // context.
      PerformanceTabManager tabManager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
      tabManager.CreateThreadTab(threadId);
    }
  }
}
