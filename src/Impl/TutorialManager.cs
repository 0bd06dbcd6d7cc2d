/*
 * Provides the fixed list of video tutorials for the welcome screen and opens a chosen one in the
 * system browser. The constructor turns each entry of myTutorialInfo into a Tutorial with its
 * themed icon and records its address under the tutorial's text. RunTutorial looks the address up
 * by that text and starts only http or https addresses. It then reports the launch to the optional
 * activity tracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.UI.Icons;
using JetBrains.Util;
using JetBrains.Util.Logging;
using System.Runtime.InteropServices;

namespace JetBrains.dotTrace.Impl
{
  [ShellComponent]
  public class TutorialManager : ITutorialManager
  {
    private readonly IActivityTrackingManager myTrackingManager;

    private readonly IList<ITutorial> myTutorials;
    private readonly IDictionary<string, Uri> myTutorialsUri; 

    public TutorialManager([NotNull] Lifetime lifetime, [NotNull] IThemedIconManager iconManager, [Optional]IActivityTrackingManager trackingManager)
    {
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      if (iconManager == null)
        throw new ArgumentNullException("iconManager");
      myTrackingManager = trackingManager;

      myTutorialsUri = new Dictionary<string, Uri>();

      // Field initializers run before the constructor body, so myTutorialInfo is already filled at
      // this point.
      myTutorials = new List<ITutorial>(myTutorialInfo.Length);
      foreach (TutorialInfo info in myTutorialInfo)
      {
        Uri uri = new Uri(info.Url);
        // The text is the lookup key, so two entries with the same text make Add throw
        // ArgumentException.
        myTutorialsUri.Add(info.Text, uri);
        myTutorials.Add(new Tutorial(info.Text, iconManager.Icons[info.ImageId].CurrentGdipBitmap96));
      }
    }

    public IEnumerable<ITutorial> Tutorials
    {
      get { return myTutorials; }
    }

    void ITutorialManager.RunTutorial(ITutorial tutorial)
    {
      // The indexer throws KeyNotFoundException for a tutorial whose text was never registered
      // here.
      Uri uri = myTutorialsUri[tutorial.Text];
      if (uri == null)
        return;
      // Any scheme other than http or https, such as file, returns silently without starting a
      // process or tracking.
      if (uri.Scheme != Uri.UriSchemeHttp &&
          uri.Scheme != Uri.UriSchemeHttps)
        return;
      try
      {
        Process.Start(uri.ToString());
      }
      catch (Exception e)
      {
        // The failure is logged and shown, and execution then continues, so tracking still runs
        // after a failed start.
        Logger.LogException(e);
        MessageBox.ShowError("Can't start internet browser", "");
      }

      // trackingManager is an optional dependency and may be null.
      if (myTrackingManager != null)
        myTrackingManager.TrackShowTutorial(uri.ToString());
    }

    /// <summary>
    /// Immutable record of one tutorial's title, icon id and address.
    /// </summary>
    private class TutorialInfo
    {
       public TutorialInfo(string text, JetBrains.UI.Icons.IconId imageId, string url)
      {
        myText = text;
        myImageId = imageId;
        myUrl = url;
      }

      private readonly IconId myImageId;
      private readonly string myText;
      private readonly string myUrl;

      public string Text
      {
        get { return myText; }
      }

      public IconId ImageId
      {
        get { return myImageId; }
      }

      public string Url
      {
        get { return myUrl; }
      }
    }

    /// <summary>
    /// Entry order here is the order in which Tutorials returns them.
    /// </summary>
    private readonly TutorialInfo[] myTutorialInfo = new[]
    {
      new TutorialInfo("Profiling .NET Applications with dotTrace Performance",
                       WelcomeThemedIcons.DemoGettingStarted.Id,
                       "http://videos.example/videocontent/profiling-net-applications-with-dottrace-performance"
      ),

      new TutorialInfo("Working with Profiling Results in dotTrace Performance",
                       WelcomeThemedIcons.DemoCallTree.Id,
                      "http://videos.example/videocontent/working-with-profiling-results-in-dottrace-performance"
      ),
    };
  }
}
