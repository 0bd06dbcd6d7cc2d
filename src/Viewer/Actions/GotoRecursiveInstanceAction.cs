/*
 * Provides a menu action whose string parameter picks a direction through recursive calls of the
 * focused call-tree node. Update always returns false, so the action system reports it as
 * unavailable. Execute reads the focused node through FocusedNode. For the previous direction it
 * searches the node's ancestors breadth-first for one with the same FId. For any other parameter
 * it reads the current snapshot from the snapshot manager.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Viewer.Actions
{
  [Action("Compare Snapshots", Id = 0)]
  public class GotoRecursiveInstanceAction : IExecutableAction
  {
    /// <summary>
    /// Both strings are compared with == against _param, which is value equality for strings; any
    /// other value takes the else branch.
    /// </summary>
    internal const string NEXT_RECURSION_NODE = "GotoNextRecursiveInstance";
    internal const string PREV_RECURSION_NODE = "GotoPrevRecursiveInstance";

    private readonly string _param;

    public GotoRecursiveInstanceAction(string param)
    {
      _param = param;
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return false;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // FocusedNode returns null when the context has no focused tree node, and Execute then
      // throws.
      ICallTreeNode<IMeasureNode> focusedNode = FocusedNode(context);
      if (focusedNode == null) throw new ApplicationException("Ficused node can not become NULL between Update and Execute");
      if (_param == PREV_RECURSION_NODE) {
        //переход к предыдущему узлу. Нужно найти первого родителя такого, что его id узла равен нашему.
        if (focusedNode.HasParents)
        {
          IEnumerable<ICallTreeNode<IMeasureNode>> parents = focusedNode.GetParents();
          // Seeding the queue with the direct parents makes the search breadth-first, so nearer
          // ancestors are tested before farther ones. Example: focused FId 7, parent A with FId 3,
          // grandparent B with FId 7: A fails and enqueues B, then B matches and the loop ends.
          Queue<ICallTreeNode<IMeasureNode>> queue = new Queue<ICallTreeNode<IMeasureNode>>(parents);
          while (queue.Count > 0) {
            ICallTreeNode<IMeasureNode> ancestor = queue.Dequeue();
            if (NodeLogic.FId(ancestor) == NodeLogic.FId(focusedNode)) break;
            if (ancestor.HasParents) {
              IEnumerable<ICallTreeNode<IMeasureNode>> ancestorParents = ancestor.GetParents();
              foreach (ICallTreeNode<IMeasureNode> ancestorParent in ancestorParents) {
                queue.Enqueue(ancestorParent);
              }
            }
          }
        }
      }
      else {
        ISnapshotManager snapshotManager = context.GetComponent<ISnapshotManager>();
        ISnapshot snapshot = snapshotManager.CurrentSnapshot.Value;
      }
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException if the focused node's Data is not an
    /// ICallTreeNode&lt;IMeasureNode&gt;; null Data casts to null.
    /// </summary>
    private static ICallTreeNode<IMeasureNode> FocusedNode(IDataContext context)
    {
      AbstractTreeNode focused = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      if (focused == null) return null;
      return (ICallTreeNode<IMeasureNode>)focused.Data;
    }
  }
}
