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
            ComponentContainerForFactoring factoring = context.GetData(DataConstants.ComponentContainerForFactoring);
            if (factoring == null)
                return;

            ILicenseCheckerComponent lcc = ComponentContainerEx.GetComponent<ILicenseCheckerComponent>(factoring.Container);
            UIApplication ui = ComponentContainerEx.GetComponent<UIApplication>(factoring.Container);
            ui.OpenUri(lcc.GetSubmitFeedbackUrl());
        }
    }
}
