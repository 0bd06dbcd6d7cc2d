// Stand-in for the platform's update service (JetBrains.Common.UI.Shell.Updates, JetBrains.UI.Updates,
// JetBrains.Common.Util.Updates): at the start the tracker checks for updates of its product; the check finds no update
// (there is no update server here) and is logged.
using JetBrains.Application;
using JetBrains.Application.Communication;
using JetBrains.Application.Environment.Components;
using JetBrains.Application.Settings;
using JetBrains.Common.Util.Updates;
using JetBrains.DataFlow;
using JetBrains.UI.Updates;
using JetBrains.Util.Logging;

namespace JetBrains.Application.Communication
{
  [ShellComponent]
  public class WebProxySettingsReader { }
}

namespace JetBrains.Common.Util.Updates
{
  public sealed class ProductDetails
  {
    public static readonly ProductDetails DotTracePerformanceViewer = new ProductDetails("dotTrace Performance Viewer");
    private ProductDetails(string name) { Name = name; }
    public string Name { get; private set; }
  }
}

namespace JetBrains.UI.Updates
{
  /// <summary>What is known here of the updates: none.</summary>
  [ShellComponent]
  public class UpdatesLocalInfoManager
  {
    public string FindUpdate(ProductDetails product, System.Version version) { return null; }
  }

  [ShellComponent]
  public class UpdatesManager { }
}

namespace JetBrains.Common.UI.Shell.Updates
{
  /// <summary>Checks for updates of the product once the program has started.</summary>
  public abstract class StandaloneUpdatesTrackerBase
  {
    protected StandaloneUpdatesTrackerBase(Lifetime lifetime, IThreading threading, UpdatesLocalInfoManager updatesLocalInfoManager,
      ProductSettingsLocation productSettingsLocation, ISettingsStore settingsStore, WebProxySettingsReader webProxySettingsReader,
      IApplicationHost product)
    {
      threading.Queue(lifetime, "Check for updates", () =>
      {
        var version = product.HostProductInfo.Version;
        var update = updatesLocalInfoManager.FindUpdate(ProductDetails, version);
        Logger.LogMessage("Checked for updates of " + ProductDetails.Name + " " + version + ": " + (update ?? "no update found"));
      });
    }

    protected abstract ProductDetails ProductDetails { get; }
  }
}
