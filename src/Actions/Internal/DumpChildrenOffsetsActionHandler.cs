/*
 * Writes the focused performance tree node's children to the console, ordered by the offset of
 * each child's first storage node. For each child it prints that offset, the first storage node's
 * left offset and the child's full signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.Snapshot.Performance.Interface.Section.CallTree;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class DumpChildrenOffsetsActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var focusedNodeProvider = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      // Enabled only when there is a focused node and it is a PerformanceTreeNodeBase.
      return focusedNodeProvider != null && focusedNodeProvider.Data is PerformanceTreeNodeBase;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var focusedNodeProvider = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      var node = focusedNodeProvider.Data as PerformanceTreeNodeBase;
      if (node != null)
      {
        // Maps each child's first storage offset to the child so the children can be printed in
        // offset order.
        var map = new Dictionary<CallTreeSectionOffset, PerformanceTreeNodeBase>();
        var children = node.GetChildren();
        Console.WriteLine("Node " + node.Signature.ToString(FunctionSignature.Options.All) + " has " + children.Count() + " children");
        CollectionUtil.ForEach(children, child =>
        {
          // Dictionary.Add throws if two children share the same first storage offset.
          map.Add(NodeLogic.GetStorageNodes(child).First().Offset, child as PerformanceTreeNodeBase);
        });
        // The keys are ordered by SortUtil.TopoSort using CallTreeSectionOffset.CompareTo, and the
        // loop prints in that order.
        var sorted = SortUtil.TopoSort(map.Keys, (offset, sectionOffset) => offset.CompareTo(sectionOffset));
        foreach (var offset in sorted)
        {
          var child = map[offset];
          var offsetStr = offset.ToString();
          var sign = NodeLogic.GetStorageNodes(child).First().LeftOffset.ToString();
          // Eight leading zero characters are cut from both strings to shorten the output, e.g.
          // "0000000012345678" prints as "12345678".
          if (offsetStr.StartsWith("00000000")) offsetStr = offsetStr.Substring(8);
          if (sign.StartsWith("00000000")) sign = sign.Substring(8);
          Console.WriteLine("    " + offsetStr + "/" + sign + ":  " + child.Signature.ToString(FunctionSignature.Options.All));
        }
      }
    }
  }
}
