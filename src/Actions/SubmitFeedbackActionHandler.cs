/*
 * Handles the submit-feedback action by taking the component container from the data context,
 * asking its license checker component for the feedback URL, and opening that URL through the UI
 * application component.
 */
namespace JetBrains.dotTrace.Actions
{
    using JetBrains.ActionManagement;
    using JetBrains.Application.DataContext;
    using JetBrains.Application.Components;
    using JetBrains.UI.Application;

    [ActionHandler]
    public class SubmitFeedbackActionHandler : IActionHandler
    {
        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
        {
            return true;
        }

        public void Execute(IDataContext context, DelegateExecute nextExecute)
        {
            ComponentContainerForFactoring factoring = context.GetData(ApplicationDataConstants.ComponentContainerForFactoring);
            // Without a component container in the context, the action does nothing.
            if (factoring == null)
                return;

            ILicenseCheckerComponent lcc = factoring.GetComponent<ILicenseCheckerComponent>();
            UIApplication ui = factoring.GetComponent<UIApplication>();
            ui.OpenUri(lcc.GetSubmitFeedbackUrl());
        }
    }
}
