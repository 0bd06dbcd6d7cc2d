/*
 * Handles two action IDs, one for the next and one for the previous recursive instance of the
 * call-tree node that has focus in the UI. The constructor stores the ID the handler was invoked
 * with, and Execute branches on it. For the previous ID, Execute searches the focused node's
 * ancestors breadth-first for a node with the same FId and stops at the first match. Any other ID
 * reads the current snapshot from the snapshot manager. Update returns false.
 */
using System;
using System.Collections.Generic;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler(NEXT_RECURSION_NODE, PREV_RECURSION_NODE)]
  public class GotoRecursiveInstanceAction : IActionHandler
  {
    /// <summary>
    /// The ActionHandler attribute binds both IDs to this handler, and Execute compares _param
    /// against them.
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
      ICallTreeNode<IMeasureNode> focusedNode = FocusedNode(context);

      // Execute throws when no tree node has focus or when that node's Data is null.
      if (focusedNode == null)
      {
        throw new ApplicationException("Ficused node can not become NULL between Update and Execute");
      }

      switch (_param)
      {
        case PREV_RECURSION_NODE:
          {
            if (focusedNode.HasParents)
            {
              IEnumerable<ICallTreeNode<IMeasureNode>> parents = focusedNode.GetParents();
              // Seeding a queue makes the search breadth-first, so direct callers are checked
              // before the callers of callers.
              Queue<ICallTreeNode<IMeasureNode>> queue = new Queue<ICallTreeNode<IMeasureNode>>(parents);
              while (queue.Count > 0)
              {
                ICallTreeNode<IMeasureNode> node = queue.Dequeue();
                // Nodes are compared by FId, so the first ancestor with the same FId as the
                // focused node ends the search.
                if (NodeLogic.FId(node) == NodeLogic.FId(focusedNode))
                {
                  return;
                }

                if (node.HasParents)
                {
                  IEnumerable<ICallTreeNode<IMeasureNode>> nodeParents = node.GetParents();
                  foreach (ICallTreeNode<IMeasureNode> nodeParent in nodeParents)
                  {
                    queue.Enqueue(nodeParent);
                  }
                }
              }
            }
            return;
          }
        default:
          {
            ISnapshotManager manager = context.GetComponent<ISnapshotManager>();
            ISnapshot wrap = manager.CurrentSnapshot.Value;

            break;
          }
      }
    }

    private static ICallTreeNode<IMeasureNode> FocusedNode(IDataContext context)
    {
      // Returns null when the context has no focused tree node; otherwise returns that node's Data
      // call-tree node.
      AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      if (node == null)
      {
        return null;
      }
      return node.Data;
    }
  }
}
