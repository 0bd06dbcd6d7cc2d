/*
 * Prints the direct children of the focused call-tree node to the console, sorted by offset. Each
 * child is shown with two storage offsets and its function signature. Update enables the action
 * only when the focused tree node carries a PerformanceTreeNodeBase, so Execute can rely on the
 * node being non-null. Execute first keys every child in a dictionary by the offset of its first
 * storage node. It then orders those keys and looks each child back up to print it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.UI.Icons;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Dump Children Offsets", Id = 9725)]
	[InternalAction()]
	public class DumpChildrenOffsetsActionHandler : IExecutableAction
	{
        public bool Update(JetBrains.Application.DataContext.IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
            AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
            return node != null && node.Data is PerformanceTreeNodeBase;
		}
		
        public void Execute(JetBrains.Application.DataContext.IDataContext context, DelegateExecute nextExecute)
        {
            AbstractTreeNode node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
			PerformanceTreeNodeBase perfNode = node.Data as PerformanceTreeNodeBase;
			if (perfNode != null)
			{
			    Dictionary<CallTreeSectionOffset, PerformanceTreeNodeBase> map = new Dictionary<CallTreeSectionOffset, PerformanceTreeNodeBase>();
                IEnumerable<ICallTreeNode<IMeasureNode>> children = perfNode.GetChildren();

                Console.WriteLine("Node " + perfNode.Signature.ToString(FunctionSignature.Options.Default) + " has " + children.Count() + " children");

                // Dictionary.Add throws if two children share the same first storage offset. First
                // throws if a child has no storage nodes.
                CollectionUtil.ForEach(children, child => map.Add(NodeLogic.GetStorageNodes(child).First().Offset, child as PerformanceTreeNodeBase));

                // The keys are ordered using the offsets' own CompareTo as the relation given to
                // TopoSort, so lines print in offset order rather than in the children's
                // enumeration order.
                List<CallTreeSectionOffset> sortedList = SortUtil.TopoSort(map.Keys, (offset, sectionOffset) => offset.CompareTo(sectionOffset));
                foreach (CallTreeSectionOffset offset in sortedList)
                {
                    PerformanceTreeNodeBase child = map[offset];
                    string firstOffsetString = offset.ToString();
                    string secondOffsetString = NodeLogic.GetStorageNodes(child).First().LeftOffset.ToString();

                    // A string that starts with eight '0' characters loses exactly those eight,
                    // which shortens the printed column. Any other string prints unchanged. The
                    // same rule is applied separately to the left offset below.
                    if (firstOffsetString.StartsWith("00000000"))
                    {
                        firstOffsetString = firstOffsetString.Substring(8);
                    }

                    if (secondOffsetString.StartsWith("00000000"))
                    {
                        secondOffsetString = secondOffsetString.Substring(8);
                    }

                    // Each line reads: first-storage offset, a slash, that same storage node's
                    // LeftOffset, then the child's signature.
                    Console.WriteLine("    " + firstOffsetString + "/" + secondOffsetString + ":  " + child.Signature.ToString(FunctionSignature.Options.Default));
                }
			}
        }
    }
}
