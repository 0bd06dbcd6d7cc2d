using System;
using BLL.Interface.Lexic;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Settings;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.Common.ActivityTracking;
using JetBrains.Common.Util;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Viewer.ActivityTracking.UI;
using JetBrains.Runtime;
using JetBrains.Threading;
using JetBrains.UI.Application;
using JetBrains.UI.Application.UserData;
using JetBrains.UI.Components;
using JetBrains.dotTrace.Common;
using ILog = JetBrains.Common.Util.ILog;

namespace JetBrains.dotTrace.Viewer.ActivityTracking.Components
{
  public class ActivityTrackingManager : IActivityTrackingManager
  {
    readonly Lifetime myLifetime;
    readonly IThreading myThreading;
    readonly IWindowBranding myWindowBranding;
    readonly IUIApplication myUiApp;
    readonly IMainWindow myMainWindow;
    readonly IActivityTrackingMonitor myActivityTrackingMonitor;
    readonly IProperty<bool> myIsActive;
    readonly IProperty<ActivityTrackingState> myTrackingState;

    const string TrackingCode = @"UA-XXXXXXXX-X";

    public ActivityTrackingManager([NotNull] Lifetime lifetime, [NotNull] ISettingsStore settingsStore,
      [NotNull] UserActivityMonitor activityMonitor, [NotNull] IThreading threading, [NotNull] IApplicationHost productName,
      [NotNull] IWindowBranding windowBranding, [NotNull] IUIApplication uiApp, [System.Runtime.InteropServices.Optional] IMainWindow mainWindow)
    { 
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      if (settingsStore == null)
        throw new ArgumentNullException("settingsStore");
      if (activityMonitor == null)
        throw new ArgumentNullException("activityMonitor");
      if (threading == null)
        throw new ArgumentNullException("threading");
      if (productName == null)
        throw new ArgumentNullException("productName");

      myLifetime = lifetime;
      myThreading = threading;
      myWindowBranding = windowBranding;
      myUiApp = uiApp;
      myMainWindow = mainWindow;
      myActivityTrackingMonitor = new GoogleActivityTrackingMonitor(
        productName.HostProductInfo.ProductTechnicalName,
        productName.HostProductInfo.Version,
        TrackingCode, PlatformLog.Instance);

      var settings = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
      myTrackingState = settings.GetValueProperty(lifetime, (ActivityTrackingSettings s) => s.State);

      myIsActive = new Property<bool>(lifetime, "IsActive");
      myIsActive.Change.Advise(lifetime, IsActiveChanged);

      TrackingState
        .MakeFlag(lifetime, state => state == ActivityTrackingState.Allowed, "ActivityTrackingIsAllowed")
        .FlowInto(lifetime, myIsActive);

      var showDialogLifetimeDef = Lifetimes.Define(lifetime);
      TrackingState
        .ForEachValue(showDialogLifetimeDef.Lifetime,
          (lt, currentState) =>
          {
            if (currentState == ActivityTrackingState.NotAsked)
            {
              activityMonitor.UserContextSwitch.Advise(
                lt,
                (active) =>
                {
                  if (!active)
                    return;
                  ShowDialog();
                  showDialogLifetimeDef.Terminate();
                });
            }
          });
    }

    static bool ourIsFirstRun = true;

    void IsActiveChanged(PropertyChangedEventArgs<bool> args)
    {
      if (!args.HasNew || !args.New)
      {
        myActivityTrackingMonitor.TurnOff();
        return;
      }

      myActivityTrackingMonitor.TurnOn();

      if (ourIsFirstRun)
      {
        ourIsFirstRun = false;
        myActivityTrackingMonitor.TrackEnvironment();
      }
    }

    void ShowDialog()
    {
      myThreading.ExecuteOrQueue(myLifetime, "ActivityTrackingManager.ShowFeedbackForm",
        () =>
        {
          using (var feedbackForm = new ProductUsageFeedbackForm(myUiApp, myWindowBranding.WindowIcon.Value))
          {
            if (feedbackForm.ShowDialog(myMainWindow) != System.Windows.Forms.DialogResult.OK)
              return;

            TrackingState.SetValue(
              feedbackForm.Participate == null ? ActivityTrackingState.NotAsked :
              feedbackForm.Participate.Value ? ActivityTrackingState.Allowed : ActivityTrackingState.Forbidden);
          }
        });
    }

    #region IActivityTrackingManager Members

    public IProperty<JetBrains.dotTrace.Common.ActivityTrackingState> TrackingState
    {
      get
      {
        return myTrackingState;
      }
    }

    public void TrackShowHelp(string keyword)
    {
      if (!myIsActive.Value)
        return;

      myActivityTrackingMonitor.TrackViewShown("HelpSystem", keyword);
    }

    public void TrackShowTutorial(string url)
    {
      if (!myIsActive.Value)
        return;

      myActivityTrackingMonitor.TrackViewShown("BuiltInTuturial", url);
    }

    public void RunAction(string action, string description)
    {
      if (!myIsActive.Value)
        return;

      myActivityTrackingMonitor.TrackViewShown("Action", action, description);
    }

    #endregion
  }
}
