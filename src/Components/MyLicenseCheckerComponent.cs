/*
 * Adapts the standard license checker for this standalone application. The constructor only
 * forwards its dependencies to LicenseCheckerComponent, in the order the base expects.
 * ShutdownProduct first runs the base shutdown and then, when IsCheckAllowed is true, posts
 * WM_CLOSE to the main window. The window therefore closes through its message loop after the call
 * returns, rather than inside it.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Env;
using JetBrains.Application.Env.Components;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.Interop.WinApi.User32Dll;
using JetBrains.Threading;
using JetBrains.UI.Application;
using JetBrains.UI.License;
using JetBrains.UI.License.LicenseServerSupport.JBAccount;
using JetBrains.Util.Lazy;

namespace JetBrains.dotTrace.Components
{
  [EnvironmentComponent(Sharing.GLOBAL)]
  internal class MyLicenseCheckerComponent : LicenseCheckerComponent
  {
    public MyLicenseCheckerComponent([NotNull] Lifetime componentLifetime,
                                     Application.IApplicationDescriptor descriptor,
                                     IThreading invocator,
                                     [NotNull] ProductSettingsLocation productSettingsLocation,
                                     [NotNull] LicenseSettingsLocation licenseSettingsLocation,
                                     JetBrainsLicenseServerAccess jetbrainsLicenseServerAccess,
                                     Lazy<IMainWindow> mainWindow,
                                     [NotNull] HelpSystem help,
                                     [NotNull] OpensUri opensUri)
      : base(componentLifetime, descriptor, productSettingsLocation, licenseSettingsLocation,
             jetbrainsLicenseServerAccess, mainWindow, opensUri, help, invocator)
    {
    }

    public override void ShutdownProduct()
    {
      base.ShutdownProduct();
      if (IsCheckAllowed.Value)
      {
        // When checking is not allowed, the base shutdown is all that happens and the window stays
        // open.
        User32Dll.Helpers.PostMessage(MainWindow.Handle, WindowsMessages.WM_CLOSE, System.IntPtr.Zero, System.IntPtr.Zero);
      }
    }
  }
}
