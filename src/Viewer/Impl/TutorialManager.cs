/*
 * Turns a fixed list of tutorial videos into tutorial entries with icons, and opens a chosen one
 * in the default browser. The constructor walks the info array once, storing each title's parsed
 * URI in a dictionary and building an ITutorial from the title and the icon's 96-dpi bitmap.
 * RunTutorial later finds the URI again by that title, starts it, and reports the launch to the
 * optional tracking manager.
 */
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
using JetBrains.Application.Icons;
using JetBrains.Util.DataStructures;
using System;

namespace JetBrains.dotTrace.Viewer.Impl
{
  [ShellComponent]
  public class TutorialManager
  {
    /// <summary>
    /// Immutable record pairing a tutorial's display title with its icon id and video URL string.
    /// </summary>
    private class TutorialInfo
    {
      private readonly IconId myImageId;
      private readonly string myText;
      private readonly string myUrl;

      public TutorialInfo(string text, IconId imageId, string url)
      {
        myText = text;
        myImageId = imageId;
        myUrl = url;
      }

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

    [CanBeNull] private readonly IActivityTrackingManager myTrackingManager;
    /// <summary>
    /// Source of the tutorials; each Text must be unique because it becomes a dictionary key, and
    /// each Url must be an absolute URI or the Uri parse in the constructor throws.
    /// </summary>
    private readonly TutorialInfo[] myTutorialInfo = new[]
    {
      new TutorialInfo("Profiling .NET Applications with dotTrace Performance", WelcomeThemedIcons.DemoGettingStarted.Id,
        "http://videos.example/videocontent/profiling-net-applications-with-dottrace-performance"),
      new TutorialInfo("Working with Profiling Results in dotTrace Performance", WelcomeThemedIcons.DemoCallTree.Id,
        "http://videos.example/videocontent/working-with-profiling-results-in-dottrace-performance")
    };

    private readonly IList<ITutorial> myTutorials;
    /// <summary>
    /// Maps tutorial title to parsed URI, so RunTutorial can recover the link from an ITutorial
    /// that carries only a title and an image.
    /// </summary>
    private readonly IDictionary<string, Uri> myTutorialsUri;

    public TutorialManager([NotNull] Lifetime lifetime, [NotNull] IThemedIconManager iconManager, [CanBeNull] IActivityTrackingManager trackingManager = null)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (iconManager == null) throw new ArgumentNullException("iconManager");
      myTrackingManager = trackingManager;
      myTutorialsUri = new Dictionary<string, Uri>();
      myTutorials = new List<ITutorial>(myTutorialInfo.Length);
      foreach (var tutorialInfo in myTutorialInfo)
      {
        var url = new Uri(tutorialInfo.Url);
        myTutorialsUri.Add(tutorialInfo.Text, url);
        // Resolves the icon through the themed icon manager now and stores its current 96-dpi GDI+
        // bitmap in the tutorial, not the icon id.
        myTutorials.Add(new Tutorial(tutorialInfo.Text, iconManager.Icons[tutorialInfo.ImageId].CurrentGdipBitmap96));
      }
    }

    public IEnumerable<ITutorial> Tutorials
    {
      get { return myTutorials; }
    }

    private void RunTutorial(ITutorial tutorial)
    {
      // The lookup is keyed by title, so the tutorial's Text must match one from myTutorialInfo.
      var outputUrl = myTutorialsUri[tutorial.Text];
      if (outputUrl == null)
        return;

      // Only http and https links are handed to the shell; any other scheme returns without
      // opening or tracking.
      if (outputUrl.Scheme != Uri.UriSchemeHttp && outputUrl.Scheme != Uri.UriSchemeHttps) return;

      try
      {
        Process.Start(outputUrl.ToString());
      }
      catch (Exception e)
      {
        Logger.LogException(e);
        MessageBox.ShowError("Can't start internet browser", string.Empty);
      }

      // Tracking runs even when the browser failed to start, because the catch block does not
      // return.
      if (myTrackingManager != null)
      {
        myTrackingManager.TrackShowTutorial(outputUrl.ToString());
      }
    }
  }
}
