/*
 * Connects the application-wide activity-tracking setting to a usage-tracking monitor, then
 * reports help, tutorial and action events through it. The stored state is exposed as
 * TrackingState. A flag derived from it, true only for ALLOWED, flows into myIsActive, and changes
 * to myIsActive turn the monitor on or off. While the state is INITIAL_STATE, the first signal
 * that the user became active requests the consent dialog, and the dialog's answer is written back
 * to the setting. The Track methods and RunAction do nothing unless myIsActive is true.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.Common.ActivityTracking.Interface;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ActivityTracking.UI;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.Snapshot.Performance;
using JetBrains.Threading;
using JetBrains.UI.Application;
using JetBrains.UI.Components;

namespace JetBrains.dotTrace.ActivityTracking.Components
{
  [ShellComponent]
  public class ActivityTrackingManager : IActivityTrackingManager
  {
    private static readonly string TrackingCode  = JetBrains.Application.Defines.GaTrackingId;
    /// <summary>
    /// Static, so the environment is tracked once per process even if several managers are created;
    /// it is cleared on the first activation.
    /// </summary>
    private static     bool  ourIsFirstRun       = true;
    private readonly   Lifetime              myLifetime;
    private readonly   IThreading            myThreading;
    private readonly   IApplicationDescriptor  myDescriptor;
    private readonly   IUIApplication        myUiApp;
    private readonly   IMainWindow           myMainWindow;
    private readonly   IActivityTrackingMonitor myActivityTrackingMonitor;
    /// <summary>
    /// Derived from TrackingState and true only while the state is ALLOWED; every public reporting
    /// method checks it before calling the monitor.
    /// </summary>
    private readonly   IProperty<bool>       myIsActive;
    private readonly   IProperty<ActivityTrackingState> myTrackingState;

    public ActivityTrackingManager([NotNull] Lifetime lifetime, [NotNull] ISettingsStore settingsStore, [NotNull] UserActivityMonitor activityMonitor,
      [NotNull] IThreading threading, [NotNull] IApplicationDescriptor descriptor, [NotNull] IUIApplication uiApp, [Optional] IMainWindow mainWindow)
    {
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      if (settingsStore == null)
        throw new ArgumentNullException("settingsStore");
      if (activityMonitor == null)
        throw new ArgumentNullException("activityMonitor");
      if (threading == null)
        throw new ArgumentNullException("threading");
      if (descriptor == null) 
        throw new ArgumentNullException("descriptor");

      myLifetime = lifetime;
      myThreading = threading;
      myDescriptor = descriptor;
      myUiApp = uiApp;
      // mainWindow is optional and may be null; it is used only as the owner of the consent
      // dialog.
      myMainWindow = mainWindow;
      myActivityTrackingMonitor = new JetBrains.Common.ActivityTracking.GA.Impl.GoogleActivityTrackingMonitor(
        descriptor.ProductName, descriptor.ProductVersion, TrackingCode, JetBrains.Common.Util.PlatformLog.Instance, null);

      // Live binding, so the property below follows later changes to the stored settings for as
      // long as lifetime lasts.
      var settings = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
      myTrackingState = settings.GetValueProperty<ActivityTrackingSettings, ActivityTrackingState>(lifetime, s => s.State);

      myIsActive = new Property<bool>(lifetime, "IsActive", false);
      // The Change handler is attached before the flow below, so a value pushed in by FlowInto
      // reaches IsActiveChanged.
      myIsActive.Change.Advise(lifetime, IsActiveChanged);
      TrackingState.MakeFlag(lifetime, state => state == ActivityTrackingState.ALLOWED, "ActivityTrackingIsAllowed").FlowInto(lifetime, myIsActive);

      // A separate lifetime nested in lifetime, so the prompt subscription can be ended on its own
      // without ending the manager.
      var showDialogLifetimeDef = Lifetimes.Define(lifetime); 
      TrackingState.ForEachValue(
        showDialogLifetimeDef.Lifetime,
        (lt, currentState) =>
        {
          // lt ends when the state changes, which drops the user-activity subscription made under
          // it.
          if (currentState == ActivityTrackingState.INITIAL_STATE)
          {
            activityMonitor.UserContextSwitch.Advise(lt, active =>
            {
              // Only a switch to active triggers the prompt; a false notification keeps waiting.
              if (!active)
                return;

              ShowDialog();
              // Terminating here means the dialog is requested at most once per manager, even if
              // the dialog leaves the state at INITIAL_STATE and ForEachValue would otherwise
              // subscribe again.
              showDialogLifetimeDef.Terminate();
            });
          }
        });
    }

    private void IsActiveChanged(PropertyChangedEventArgs<bool> args)
    {
      // A missing new value is handled like false, so the monitor is off unless tracking is
      // explicitly active.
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

    private void ShowDialog()
    {
      // The form is shown through ExecuteOrQueue under myLifetime rather than directly inside the
      // user-activity callback.
      myThreading.ExecuteOrQueue(
        myLifetime, "ActivityTrackingManager.ShowFeedbackForm",
        () =>
        {
          using (var sendReportForm = new ProductUsageFeedbackForm(myUiApp, myDescriptor))
          {
            // Closing the dialog any other way leaves the stored state unchanged, so tracking
            // stays inactive.
            if (sendReportForm.ShowDialog(myMainWindow) != DialogResult.OK)
              return;

            // No answer keeps INITIAL_STATE, true maps to ALLOWED and false to DENIED. Writing the
            // setting updates myIsActive through the flow set up in the constructor.
            if (!sendReportForm.Participate.HasValue)
              TrackingState.SetValue(ActivityTrackingState.INITIAL_STATE);
            else 
              TrackingState.SetValue(sendReportForm.Participate.Value ? ActivityTrackingState.ALLOWED : ActivityTrackingState.DENIED);
          }
        });
    }

    public IProperty<ActivityTrackingState> TrackingState
    {
      get { return myTrackingState; }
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

    /// <summary>
    /// Reported under the "Action" category with the action name and description; the adjust-time
    /// manager passes a null description.
    /// </summary>
    public void RunAction(string action, string description)
    {
      if (!myIsActive.Value)
        return;

      myActivityTrackingMonitor.TrackViewShown("Action", action, description);
    }
  }
}
