/*
 * A console action enabled only when the current snapshot view is a SnapshotViewBase whose tree
 * structure comes from a CalleeTreeStructureProvider. When the view qualifies, Execute writes a
 * header line to the console, then each folded call's offset, signature and fold strategy. When the view is not a SnapshotViewBase, it shows an info box saying
 * folding is unavailable.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TreeViews;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Dump Fold Content", Id = 4995)]
	[InternalAction()]
	public class DebugDumpFoldContentActionHandler : IExecutableAction
	{
        public bool Update(JetBrains.Application.DataContext.IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
            ISnapshotView view = context.GetData(PerformanceDataConstants.SnapshotView);

            SnapshotViewBase snapViewBase = view as SnapshotViewBase;
            // Both tests must pass. The as-cast yields null for any other view type, and the
            // provider must be the callee variant.
            return snapViewBase != null && snapViewBase.TreeStructureProvider is CalleeTreeStructureProvider;
		}
		
        public void Execute(JetBrains.Application.DataContext.IDataContext context, DelegateExecute nextExecute)
        {
            ISnapshotView view = context.GetData(PerformanceDataConstants.SnapshotView);
            SnapshotViewBase snapViewBase = view as SnapshotViewBase;
            // There are three outcomes. A view that is not a SnapshotViewBase shows the info box.
            // A base view with another provider type does nothing. A callee provider prints the
            // header and the fold map.
            if (snapViewBase != null)
            {
                CalleeTreeStructureProvider calleeProvider = snapViewBase.TreeStructureProvider as CalleeTreeStructureProvider;
                if (calleeProvider != null)
                {
                    Console.WriteLine("-- Dump of the fold content --");
                    // Each folded call: where it is stored (a node built from other calls has no place) and its function.
                    foreach (var folded in calleeProvider.myFoldContentMap.Keys)
                    {
                        var strategy = calleeProvider.myFoldContentMap[folded];
                        var offsets = string.Join(",", folded.GetStorageNodes().Select(node => node.Offset.ToString()).ToArray());
                        Console.WriteLine("{0} -> {1} ({2})", offsets.Length == 0 ? "-" : offsets, folded.Signature, strategy.Name);
                    }
                }
            }
            else
            {
                MessageBox.ShowInfo("Current view does not provide Folding facility", "Failed to get folding provider");
            }
        }
    }
}
