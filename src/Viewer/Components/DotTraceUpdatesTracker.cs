/*
 * Update checker for the standalone viewer. All checking comes from StandaloneUpdatesTrackerBase,
 * which receives every constructor dependency unchanged; this class only supplies the product
 * identity.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Communication;
using JetBrains.Application.Environment.Components;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Common.UI.Shell.Updates;
using JetBrains.Common.Util.Updates;
using JetBrains.DataFlow;
using JetBrains.UI.Updates;

namespace JetBrains.dotTrace.Viewer.Components
{
  [ShellComponent]
  public class DotTraceUpdatesTracker : StandaloneUpdatesTrackerBase
  {
    /// <summary>
    /// Parameters are forwarded in the same order to the base constructor and are not used here
    /// directly.
    /// </summary>
    public DotTraceUpdatesTracker([NotNull] Lifetime lifetime, 
                                  [NotNull] IThreading threading, 
                                  [NotNull] UpdatesLocalInfoManager updatesLocalInfoManager,
                                  [NotNull] ProductSettingsLocation productSettingsLocation, 
                                  [NotNull] ISettingsStore settingsStore, 
                                  [NotNull] WebProxySettingsReader webProxySettingsReader, 
                                  [NotNull] IApplicationHost product)
      : base(lifetime, threading, updatesLocalInfoManager, productSettingsLocation, settingsStore, webProxySettingsReader, product)
    {
    }

    /// <summary>
    /// The only product-specific input: it reports the dotTrace Performance viewer product details
    /// to the base tracker.
    /// </summary>
    protected override ProductDetails ProductDetails { get { return ProductDetails.DotTracePerformanceViewer; } }
  }
}
