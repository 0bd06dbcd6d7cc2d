// Stand-in for the analytics service (JetBrains.Application.ActivityTrackingNew, JetBrains.Common.ActivityTracking,
// Analytics.BLL.Interface): nothing is sent anywhere. While a monitor is on, what it is given is recorded locally, one
// line a report, in dotTrace/ActivityTracking.txt of the user's application data, and logged; while it is off, nothing
// is recorded. The user's activity is the main window showing, being activated or left. The action manager takes the platform's
// action tracking; the viewer's own reports go through its tracking manager to the monitor.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Analytics.BLL.Interface;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.UI.Application;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JetBrains.Application.ActivityTrackingNew
{
  public interface IActivityTracking { }

  [ShellComponent]
  public class LocalActivityTracking : IActivityTracking { }
}

namespace Analytics.BLL.Interface
{
  public interface IActivityTrackingMonitor
  {
    void TurnOn();
    void TurnOff();
    void TrackEnvironment();
    void TrackViewShown(string view, string name, string description = null);
  }
}

namespace JetBrains.Common.Util
{
  public interface ILog
  {
    void Info(string message);
  }

  public sealed class PlatformLog : ILog
  {
    public static readonly PlatformLog Instance = new PlatformLog();
    public void Info(string message) { JetBrains.Util.Logging.Logger.LogMessage(message); }
  }
}

namespace JetBrains.Common.ActivityTracking
{
  /// <summary>Records reports locally while turned on. The monitor made last is the one the statistics providers report through.</summary>
  public class GoogleActivityTrackingMonitor : IActivityTrackingMonitor
  {
    public static readonly string File = Path.Combine(new Application.Env.Components.AnyProductSettingsLocation().Folder, "dotTrace", "ActivityTracking.txt");

    private readonly string myProduct;
    private readonly Util.ILog myLog;

    public GoogleActivityTrackingMonitor(string product, Version version, string trackingCode, Util.ILog log, object proxy)
    {
      myProduct = product + " " + version;
      myLog = log;
      Current = this;
    }

    internal static GoogleActivityTrackingMonitor Current { get; private set; }

    public bool IsOn { get; private set; }

    public void TurnOn() { IsOn = true; }

    public void TurnOff() { IsOn = false; }

    public void TrackEnvironment()
    {
      Record("environment", myProduct + "; " + Environment.OSVersion + "; " + Environment.ProcessorCount + " processors");
    }

    public void TrackViewShown(string view, string name, string description = null)
    {
      Record("view", view + " " + name + (description == null ? "" : " " + description));
    }

    internal void Record(string kind, string text)
    {
      if (!IsOn) return;
      var line = kind + " " + text;
      myLog.Info("Usage report: " + line);
      Directory.CreateDirectory(Path.GetDirectoryName(File));
      System.IO.File.AppendAllText(File, line + Environment.NewLine);
    }
  }

  public static class PlatformActivityTracker
  {
    /// <summary>A provider of statistics records of its own kind.</summary>
    public abstract class ActivityTrackingProviderBase
    {
      private readonly string myKind;

      protected ActivityTrackingProviderBase(object viewer, string kind) { myKind = viewer + "." + kind; }

      /// <summary>Records the statistics, through the current monitor while it is on.</summary>
      protected void CollectStatistics(JObject statistics)
      {
        var monitor = GoogleActivityTrackingMonitor.Current;
        if (monitor != null) monitor.Record("statistics " + myKind, statistics.ToString(Formatting.None));
      }
    }
  }

  /// <summary>Fires true when the user turns to the program (its main window shows or is activated), false when the user
  /// leaves it.</summary>
  [ShellComponent]
  public class UserActivityMonitor
  {
    public UserActivityMonitor(Lifetime lifetime, [Optional] IMainWindow mainWindow)
    {
      UserContextSwitch = new Signal<bool>();
      var form = mainWindow as Form;
      if (form == null) return;
      EventHandler activated = (sender, e) => UserContextSwitch.Fire(true), deactivated = (sender, e) => UserContextSwitch.Fire(false);
      form.Shown += activated;
      form.Activated += activated;
      form.Deactivate += deactivated;
      lifetime.AddAction(() => { form.Shown -= activated; form.Activated -= activated; form.Deactivate -= deactivated; });
    }

    public Signal<bool> UserContextSwitch { get; private set; }
  }
}
