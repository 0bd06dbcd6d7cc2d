/*
 * A standalone shell bound to the profiler's main window. It turns a license check failure during
 * startup into a queued application exit, and it rebroadcasts license changes through a static
 * event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.License;
using JetBrains.ComponentModel;
using JetBrains.dotTrace.UI;
using JetBrains.Threading;
using JetBrains.Annotations;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Impl
{
  internal class DotTraceShell : StandaloneApplicationShell
  {
    public DotTraceShell(IShellStarter starter, IList<AssemblyConfiguration> configurations, [NotNull] IWin32Window mainWindow)
      : base(starter, configurations)
    {
      if (mainWindow == null)
        throw new ArgumentNullException("mainWindow");

      MainWindow = mainWindow;
    }

    public override void Startup()
    {
      // Startup must already run under the current reentrancy guard, and the catch block below
      // queues its exit onto that same guard.
      ReentrancyGuard.Current.AssertGuarded();

      try
      {
        using (ReadLockCookie.Create())
          base.Startup();
      }
      catch (LicenseCheckFailureException)
      {
        // The exit is queued under "StopShell" instead of being called here, so it is deferred to
        // the guard rather than run inside Startup.
        ReentrancyGuard.Current.Queue("StopShell", Application.Exit);
      }
    }

    public override void OnLicenseChanged()
    {
      base.OnLicenseChanged();

      // The static delegate is copied first, so a handler removed on another thread cannot leave a
      // null to invoke.
      var handler = LicenseChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    public static event EventHandler LicenseChanged;
  }
}
