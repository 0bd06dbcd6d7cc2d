/*
 * Help system that reports the keyword to the optional activity-tracking manager after the base
 * ShowHelp has run.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JetBrains.dotTrace.ShellBase;
using JetBrains.UI.Application;
using JetBrains.Util.Lazy;

namespace JetBrains.dotTrace.ActivityTracking.Components
{
  public class HelpSystemWithTracking : HelpSystem
  {
    private readonly IActivityTrackingManager myTrackingManager;

    /// <summary>
    /// trackingManager is optional and may be null, in which case help is shown with no report.
    /// </summary>
    public HelpSystemWithTracking(IEnumerable<IShowHelp> showhelps, Lazy<OfflineHelp> offlinehelp,
      [Optional] IActivityTrackingManager trackingManager)
      : base(showhelps, offlinehelp)
    {
      myTrackingManager = trackingManager;
    }

    public override void ShowHelp(string keyword, HelpKind kind)
    {
      base.ShowHelp(keyword, kind);
      if (myTrackingManager != null)
        myTrackingManager.TrackShowHelp(keyword);
    }
  }
}
