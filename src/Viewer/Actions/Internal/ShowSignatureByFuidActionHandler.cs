/*
 * Shows in a message box the signature of the function whose numeric id the user types. Update
 * requires a snapshot in the data context. Execute prompts for non-empty text and parses it as an
 * unsigned integer. It then wraps that integer in a FunctionId and asks the snapshot for the
 * matching signature.
 */
using System;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Common.Util.Metadata;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Actions.Internal
{
    [Action("Show Signature by FUID", Id = 2200)]
	[InternalAction()]
	public class ShowSignatureByFuidActionHandler : IExecutableAction
	{
        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
		    return context.GetData(DataConstants.Snapshot) != null;
		}
		
        public void Execute(IDataContext context, DelegateExecute nextExecute)
        {
            PromptWinForm promptForm = context.GetComponent<PromptWinFormHelper>().
                GetForm("Enter Fuid", "Fuid", string.Empty, s =>
			                {
			                    if (s.Length <= 0)
			                        return "The string must not be empty.";

			                    return null;
			                });

			if (promptForm.ShowDialog())
			{
			    uint fuid;
			    // uint.TryParse accepts decimal digits only. "42" works, while "-1", "2A" or
			    // anything above 4294967295 shows the error box and stops.
			    if (!uint.TryParse(promptForm.Value, out fuid))
			    {
			        MessageBox.ShowError("Can not parse Fuid from input string", "");
			        return;
			    }

			    PerformanceSnapshot snapshot = context.GetData(DataConstants.Snapshot);
				FunctionId fid = FunctionId.Create(fuid);
                FunctionSignature signature = snapshot.GetSignature(fid);

                // The signature is printed with its parameterless ToString, not the
                // Options.Default form used by the offset dump.
                MessageBox.ShowInfo(signature.ToString(), "");
			}
		}
    }
}
