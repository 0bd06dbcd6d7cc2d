/*
 * Menu action that opens the host product's homepage. Update enables it only when the application
 * host reports a non-null product URL, and Execute hands that URL to the UI application to open.
 */
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.UI.ActionsRevised;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Viewer.Actions 
{
  [Action("Product &Homepage", Id = 9696)]
  public class ProductHomeActionHandler : IExecutableAction
  {

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetComponent<IApplicationHost>().HostProductInfo.ProductUrl != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var app = context.GetComponent<UIApplication>();
      var applicationHost = context.GetComponent<IApplicationHost>();
      // The URL is read again from the host here rather than kept from Update.
      app.OpenUri(applicationHost.HostProductInfo.ProductUrl);
    }
  }
}
