/*
 * Opens the product's home page. Update enables the action only when the application descriptor
 * has a ProductURL. Execute passes that URL to UIApplication.OpenUri.
 */
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  internal class ProductHomeActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      IApplicationDescriptor descriptor = context.GetComponent<IApplicationDescriptor>();
      // A null URL disables the action, which lets Execute pass ProductURL without checking it.
      return descriptor.ProductURL != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      UIApplication application = context.GetComponent<UIApplication>();
      IApplicationDescriptor descriptor = context.GetComponent<IApplicationDescriptor>();
      application.OpenUri(descriptor.ProductURL);
    }
  }
}
