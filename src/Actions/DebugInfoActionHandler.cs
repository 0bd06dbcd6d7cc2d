/*
 * Debug action that opens a properties form for the focused tree node. It resolves the node's
 * underlying call tree storage nodes and passes them, together with the value of FId() and the
 * current snapshot, to a DebugPropertiesForm. The action is enabled only when a focused node with
 * data exists and that data is not a ZeroFoldedNode.
 */
using System.Collections.Generic;

using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.Actions;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.Folding;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("Debug Properties")]
  public class DebugInfoActionHandler : IActionHandler
  {
    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      return node != null && node.Data != null && !(node.Data is ZeroFoldedNode);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      // Execute does not test for null again, so it relies on Update having enabled the action
      // only for a focused node with data.
      var callTreeNode = node.Data;
      List<CallTreeSectionNode> storageNodes = NodeLogic.GetStorageNodes(callTreeNode);

      var propertiesForm = new DebugPropertiesForm(callTreeNode.FId(), context.GetData(SnapShotApi.Performance.DataConstants.Snapshot), storageNodes);
      // Show instead of ShowDialog, so the form stays open next to the main window and Execute
      // returns at once.
      propertiesForm.Show();
    }

    #endregion
  }
}
