/*
 * Shows the quick info form as a modal dialog over the main window. When the user confirms a
 * change, it asks the presentation manager to redraw the call tree views. It is enabled only while
 * the context has a properties provider and a focused node whose data is not a zero-folded node.
 */
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.PresentationManager;
using JetBrains.dotTrace.SnapShotViews.Performance.Folding;
using JetBrains.dotTrace.SnapShotViews.Performance.QuickInfo;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions
{
  [Action("Quick Info")]
  // ReSharper disable once UnusedMember.Global
  public class QuickInfoActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var provider = context.GetData(UIModelDataConstants.NodePropertiesProvider);
      AbstractTreeNode currentNode = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      return provider != null && currentNode != null && !(currentNode.Data is ZeroFoldedNode);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      INodePropertiesProvider provider = context.GetData(UIModelDataConstants.NodePropertiesProvider);

      // The cast to QuickInfoFormBase gives access to IsContentChanged, and using disposes the
      // form once the dialog closes.
      using (var form = (QuickInfoFormBase) provider.GetQuickInfoForm())
      {
        if (form == null)
        {
          return;
        }

        DialogResult result = form.ShowDialog(context.GetComponent<IMainWindow>());

        // The focus and view are read again after the dialog closes. The redraw needs both to be
        // present, the result to be OK and the form's content to have changed.
        AbstractTreeNode currentNode = context.GetData(UIModelDataConstants.FocusedNodeProvider);
        ISnapshotView view = context.GetData(PerformanceDataConstants.SnapshotView);

        if (result == DialogResult.OK && form.IsContentChanged && view != null && currentNode != null)
        {
          context.GetComponent<IPresentationManager>().OnPresentationChanged();
        }
      }
    }
  }
}
