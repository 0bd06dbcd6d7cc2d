/*
 * Copies the signature of the call tree node in the data context to the clipboard.
 */
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.DataContext;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions.ClipboardActions
{
  /// <summary>Puts the focused function's signature on the clipboard as text.</summary>
  [Action("Copy Signature")]
  public class CopySignatureToClipboardActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var node = context.GetData(Model.DataConstants.CallStackNodeProvider);
      // The action is disabled without a node or when the node has no signature, which Execute
      // reads again without checking.
      return node != null && node.Signature != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // Clipboard.SetText needs a single-threaded apartment thread.
      Clipboard.SetText(context.GetData(Model.DataConstants.CallStackNodeProvider).Signature.ToString());
    }
  }
}
