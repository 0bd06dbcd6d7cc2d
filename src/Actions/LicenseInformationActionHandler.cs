/*
 * Shows license information through the license checker component, styled with the theming
 * component. Update always enables the action. Execute resolves both components with
 * TryGetComponent and silently does nothing if either one is missing.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.Application;
using JetBrains.UI.Theming;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class LicenseInformationActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ILicenseCheckerComponent licenseChecker = context.TryGetComponent<ILicenseCheckerComponent>();
      ITheming theming = context.TryGetComponent<ITheming>();

      if (licenseChecker == null || theming == null)
      {
        return;
      }

      licenseChecker.ShowLicense(theming);
    }
  }
}
