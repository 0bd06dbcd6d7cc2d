/*
 * Asks the user for a section and offset, loads the call-tree node stored there and opens it in a
 * new call-tree tab (the program has no caller-callee view). Execute shows a prompt whose validator rejects only empty text. It parses
 * the answer into a CallTreeSectionOffset and loads the node from the snapshot. The private
 * Execute overload then wraps that node in a SnapshotTreeNode and builds a tab root attached to
 * the current view's root node. No tab opens when the builder refuses the node or the context has
 * no root.
 */
using System.Globalization;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.Util;
using DataConstants = JetBrains.dotTrace.SnapShotApi.Performance.DataConstants;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Open Node by Offset", Id = 5428)]
	[InternalAction()]
	public class OpenByNodeOffsetActionHandler : IExecutableAction
	{
        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
		    return context.GetData(DataConstants.Snapshot) != null;
		}
		
        public void Execute(IDataContext context, DelegateExecute nextExecute)
        {
            PromptWinForm promptForm = context.GetComponent<PromptWinFormHelper>().
                GetForm("Find Function by Section Offset", "Offset/Section", string.Empty, s =>
			                {
			                    // Validator contract: returning null accepts the text and
			                    // returning a string shows it as the error. So only an empty entry
			                    // is blocked here, and malformed text is caught after the dialog
			                    // closes.
			                    if (s.Length <= 0)
			                        return "The string must not be empty.";

			                    return null;
			                });

			if (promptForm.ShowDialog())
			{
				// The input has the form section/offset; for example "1F/40" splits into "1F" and
				// "40". No slash or more than one slash gives a length other than 2, which is
				// rejected.
				string[] split = promptForm.Value.Split('/');

			    if (split.Length != 2)
			    {
			        MessageBox.ShowError("Parameters are not parseable", "");
			        return;
			    }

			    long section;
			    int offset;
			    // The section is parsed as hexadecimal and the offset as decimal, so "1F/40" gives
			    // section 31 and offset 40. HexNumber accepts no 0x prefix, and a value out of
			    // range for long or int fails the parse.
			    bool sectionParsed = long.TryParse(split[0], NumberStyles.HexNumber, null, out section);
			    bool offsetParsed = int.TryParse(split[1], out offset);

                if (!sectionParsed || !offsetParsed)
                {
                    MessageBox.ShowError("Parameters are not parseable", "");
                    return;
                }

                PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
                // The snapshot is read again after the dialog closes. If none is present, the
                // method ends without a message.
                if (snapshot == null)
                    return;

			    CallTreeSectionOffset nodeOffset = CallTreeSectionOffset.Construct(section, offset);

                CallTreeSectionNode node = snapshot.LoadFunctionNode(nodeOffset);
                if (node == null)
                {
                    MessageBox.ShowError("No such node with the goven offset", "");
                    return;
                }

                Execute(node, context);
			}
        }

        /// <summary>
        /// Opens a tab for one node. The snapshot, the root node provider and the view all come
        /// from the same data context the action ran in.
        /// </summary>
        private static void Execute(CallTreeSectionNode node, IDataContext context)
        {
            PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
            if (snapshot == null)
                return;

            PerformanceTabTracker tracker = snapshot.ComponentContainer.GetComponent<PerformanceTabTracker>();
            ITabRootBuilder builder = snapshot.ComponentContainer.GetComponent<ITabRootBuilder>();            
            SnapshotTreeNode newNode = SnapshotTreeNode.CreateNode(new[] {node}, snapshot);

            IRootNodeProvider nodeProvider = context.GetData(SnapShotViews.Model.DataConstants.RootNodeProvider);
            // Without a root node provider there is no host node to attach the tab root to, so the
            // check below fails and nothing opens.
            ICallTreeNode<IMeasureNode> hostNode = nodeProvider != null ? nodeProvider.Root : null;
            if (newNode != null && hostNode != null && builder.CanCreateCallTreeNodeTabRoot(newNode))
            {
                ISnapshotView view = context.GetData(PerformanceDataConstants.SnapshotView);
                ITabRoot nodeRoot = builder.CreateCallTreeNodeTabRoot(newNode, hostNode, view, false);
			    
                // Only a non-null tab root becomes a tab, and it always opens in the call-tree view.
                if (nodeRoot != null)
                    tracker.CreateTab(nodeRoot, ViewType.CallTree, true, true);
            }
		}
    }
}
