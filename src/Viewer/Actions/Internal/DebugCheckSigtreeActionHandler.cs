/*
 * Walks the whole signature namespace tree of the current snapshot and, for every method leaf,
 * loads all call-tree nodes of that function. Progress is printed to the console. Execute gets the
 * tree from the snapshot's ISignaturesProvider and starts the recursive ExploreNode at its root.
 * ExploreNode prints class names on the way down and hands each leaf's function id to
 * IsAchievable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Common.Util.Metadata;
using JetBrains.Common.Util.SignatureTree;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.DotTrace.DalInterface.Performance.Fuids;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.SignatureTree;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Check Signature Tree", Id = 9980)]
	[InternalAction()]
	public class DebugCheckSigtreeActionHandler : IExecutableAction
	{
        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
		    return context.GetData(DataConstants.Snapshot) != null;
        }
		
        public void Execute(IDataContext context, DelegateExecute nextExecute)
        {
            PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
            if (snapshot == null) return;

            ISnapshotNamespaceTree tree = snapshot.ComponentContainer.GetComponent<ISignaturesProvider>().Tree;
            ExploreNode(tree.Root, snapshot);
        }

        private static void ExploreNode(INamespaceTreeNode node, PerformanceSnapshot snapshot)
        {
            // Inner nodes are visited depth-first. Only those flagged IsClass print their full
            // name, so namespace levels pass silently.
            if (!node.IsLeaf)
            {
                if (node.IsClass)
                    Console.WriteLine(node.FullName);

                foreach (INamespaceTreeNode child in node.Children)
                    ExploreNode(child, snapshot);
            }
            else
            {
                // The leaf's method id is converted to a dotTrace FunctionId. The known root and
                // invalid ids are skipped and never loaded.
                FunctionId fuid = FuidConverter.ToDotTraceFid(node.MethodViewData.Id);

                if (fuid != KnownFunctionId.RootId && fuid != KnownFunctionId.Invalid)
                    IsAchievable(fuid, snapshot);
            }
        }

        private static void IsAchievable(FunctionId id, PerformanceSnapshot snapshot)
        {
            // Loads every node for the function with both extra arguments null and prints only the
            // count. A function with no nodes prints "Loaded 0 nodes".
            List<CallTreeSectionNode> list = snapshot.LoadAllNodes(id, null, null);
            Console.WriteLine("Loaded {0} nodes", list.Count);
        }
    }
}
