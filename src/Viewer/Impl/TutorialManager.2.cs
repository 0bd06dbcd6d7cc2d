#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Common;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.UI.Icons;
using JetBrains.Util;
using JetBrains.Util.Logging;

#endregion

namespace JetBrains.dotTrace.Viewer.Impl
{
  [ShellComponent]
  public class TutorialManager
  {
    [CanBeNull]
    private readonly IActivityTrackingManager myTrackingManager;
    private readonly IList<ITutorial> myTutorials;
    private readonly IDictionary<string, Uri> myTutorialsUri;

    private readonly TutorialInfo[] myTutorialInfo =
    {
      new TutorialInfo("Profiling .NET Applications with dotTrace Performance",
        WelcomeThemedIcons.DemoGettingStarted.Id,
        "http://videos.example/videocontent/profiling-net-applications-with-dottrace-performance"),
      new TutorialInfo("Working with Profiling Results in dotTrace Performance",
        WelcomeThemedIcons.DemoCallTree.Id,
        "http://videos.example/videocontent/working-with-profiling-results-in-dottrace-performance")
    };

    public TutorialManager([NotNull] Lifetime lifetime, [NotNull] IThemedIconManager iconManager, [CanBeNull, Optional] IActivityTrackingManager trackingManager)
    {
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      
      if (iconManager == null)
        throw new ArgumentNullException("iconManager");

      myTrackingManager = trackingManager;
      myTutorialsUri = new Dictionary<string, Uri>();
      myTutorials = new List<ITutorial>(myTutorialInfo.Length);
      foreach (var tutorialInfo in myTutorialInfo)
      {
        var uri = new Uri(tutorialInfo.Url);
        myTutorialsUri.Add(tutorialInfo.Text, uri);
        myTutorials.Add(new Tutorial(tutorialInfo.Text, (Image) iconManager.Icons[tutorialInfo.ImageId].CurrentGdipBitmap96));
      }
    }

    public IEnumerable<ITutorial> Tutorials
    {
      get { return myTutorials; }
    }

    private void RunTutorial(ITutorial tutorial)
    {
      var uri = myTutorialsUri[tutorial.Text];
      if (uri == null)
        return;

      if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
        return;

      try
      {
        System.Diagnostics.Process.Start(uri.ToString());
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
        MessageBox.ShowError("Can't start internet browser", "");
      }

      if (myTrackingManager != null)
        myTrackingManager.TrackShowTutorial(uri.ToString());
    }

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
  }
}
