/*
 * Asks for a section/offset pair, loads the call-tree node at that place and navigates the current
 * callee view along the paths that lead to it. Parsing matches the Open Node by Offset action: one
 * slash, a hexadecimal section and a decimal offset. The finder stored under FindBySigProvider is
 * cast to CalleeViewTreeNodeFinder and told to find paths to the node. It is then handed to the
 * navigator along with the node's signature.
 */
using System.Globalization;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.Find;
using JetBrains.UI.Controls.BaseItemControls;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.Util;
using DataConstants = JetBrains.dotTrace.SnapShotApi.Performance.DataConstants;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Find Node By Offset", Id = 15832)]
	[InternalAction()]
	public class FindByNodeOffsetActionHandler : IExecutableAction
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
			                    if (s.Length <= 0)
			                        return "The string must not be empty.";

			                    return null;
			                });

			if (promptForm.ShowDialog())
			{
				string[] split = promptForm.Value.Split('/');

			    // A count other than 2 means no slash or several, for example "1F" or "1F/40/2".
			    if (split.Length != 2)
			    {
                    MessageBox.ShowError("Hey, guy, the proper format was described in the form!!!", "");
                    return;
			    }

			    long section;
			    int offset;
			    // "1F/40" gives section 31, read as hexadecimal, and offset 40, read as decimal.
			    bool sectionParsed = long.TryParse(split[0], NumberStyles.HexNumber, null, out section);
			    bool offsetParsed = int.TryParse(split[1], out offset);

			    if (!sectionParsed || !offsetParsed)
			    {
			        MessageBox.ShowError("Parameters are not parseable", "");
			        return;
			    }

                PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
                CallTreeSectionOffset nodeOffset = CallTreeSectionOffset.Construct(section, offset);
			    CallTreeSectionNode node = snapshot.LoadFunctionNode(nodeOffset);
			    if (node == null)
			    {
			        MessageBox.ShowError("No such node with the goven offset", "");
			        return;
			    }

                // The direct cast throws InvalidCastException if the stored provider is some other
                // type. A null provider skips navigation entirely.
                CalleeViewTreeNodeFinder provider = (CalleeViewTreeNodeFinder)context.GetData(UIModelDataConstants.FindBySigProvider);
                if (provider != null)
                {
                    // Paths are found first. The same provider object is then passed to Navigate
                    // together with the signature looked up from the node's FuId.
                    provider.FindPaths(node);

                    INavigatorController controller = context.GetData(UIModelDataConstants.NavigatorController);
                    controller.Navigate(snapshot.GetSignature(node.FuId), provider);
			    }
			}
		}
    }
}
