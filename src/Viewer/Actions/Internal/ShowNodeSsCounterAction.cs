/*
 * Provides an internal diagnostic action that reports counts for the focused call-tree node in a
 * message box. Update enables it only for a focused node whose Data is present and is not a
 * ZeroFoldedNode. Execute counts storage sections and the nodes sharing the focused node's FId,
 * both under the tab's root and across the whole snapshot.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.Folding;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
  [Action("Show NodeSS Counter", IdeaShortcuts = new[] {"Control+Shift+K"}, VsShortcuts = new[] {"Control+Shift+K"}, Id = 6781)]
  [InternalAction]
  public class ShowNodeSsCounterAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      // Execute depends on this check: it dereferences node.Data without testing it again.
      return node != null && node.Data != null && !(node.Data is ZeroFoldedNode);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      PerformanceSnapshot snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      ICallTreeNode<IMeasureNode> focusedNode = (ICallTreeNode<IMeasureNode>)node.Data;
      IRootNodeProvider rootNodeProvider = context.GetData(SnapShotViews.Model.DataConstants.RootNodeProvider);
      // Without a root provider, root is null and is passed on as is to CalcNodesUnderTheRoot.
      ICallTreeNode<IMeasureNode> root = rootNodeProvider == null ? null : rootNodeProvider.Root;
      int countInTab = snapshot.CalcNodesUnderTheRoot(root, NodeLogic.FId(focusedNode), false);
      int countInSnapshot = snapshot.CountNodesUnderAllRoots(NodeLogic.FId(focusedNode));
      // The storage node count becomes the Content figure in the message.
      List<CallTreeSectionNode> storageNodes = NodeLogic.GetStorageNodes(focusedNode);
      string message = "Content: " + storageNodes.Count + "\nCounter: " + countInTab + " in Tab";
      // Example: 2 storage nodes, 5 in the tab and 9 overall give "Content: 2\nCounter: 5 in Tab,
      // 9 in whole Ss". If both counts are 5, the message ends "5 in Tab and Ss".
      if (countInSnapshot != countInTab) message += ", " + countInSnapshot + " in whole Ss"; else message += " and Ss";
      MessageBox.ShowInfo(message, "");
    }
  }
}
