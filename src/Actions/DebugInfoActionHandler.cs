using System.Collections.Generic;

using JetBrains.ActionManagement;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.Profiler.Snapshot.Performance.Interface.Section.CallTree;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class DebugInfoActionHandler : IActionHandler
  {
    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      return node != null && node.Data != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      var callTreeNode = (ICallTreeNode<IMeasureNode>) node.Data;
      List<ICallTreeSectionNode> storageNodes = NodeLogic.GetStorageNodes(callTreeNode);

      var propertiesForm = new DebugPropertiesForm(callTreeNode.FId(), (PerformanceSnapshot) callTreeNode.Host, storageNodes);
      propertiesForm.Show();
    }

    #endregion
  }
}
