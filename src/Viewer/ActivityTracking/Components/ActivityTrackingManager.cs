/*
 * Keeps usage tracking in step with a stored, application-wide consent setting, and asks the user
 * for consent once. The constructor binds the setting as a live property. It derives a flag that
 * is true only for Allowed and flows it into myIsActive, whose change handler turns the monitor on
 * or off. While the state is Unknown, it waits for the user to become active, shows the consent
 * form through the threading component, and then stops listening. The Track and RunAction methods
 * forward events to the monitor only while myIsActive is true.
 */
using System;
using System.Runtime.InteropServices;
using Analytics.BLL.Interface;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Settings;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Common.ActivityTracking;
using JetBrains.Common.Util;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.Viewer.ActivityTracking.UI;
using JetBrains.UI.Application;
using JetBrains.Util.Logging;
using System.Windows.Forms;
using JetBrains.UI.StdApplicationUI;

namespace JetBrains.dotTrace.Viewer.ActivityTracking.Components
{
    [ShellComponent]
    public class ActivityTrackingManager : IActivityTrackingManager
    {
        /// <summary>
        /// Passed as is to the monitor, together with the host product's technical name and
        /// version.
        /// </summary>
        private const string TrackingCode = "UA-00000000-0";

        private readonly Lifetime myLifetime;
        private readonly IThreading myThreading;
        private readonly IWindowBranding myWindowBranding;
        private readonly IUIApplication myUiApp;
        private readonly IMainWindow myMainWindow;
        private readonly IActivityTrackingMonitor myActivityTrackingMonitor;
        private readonly IProperty<bool> myIsActive;
        private readonly IProperty<ActivityTrackingState> myTrackingState;

        public ActivityTrackingManager(
            [NotNull] Lifetime lifetime, [NotNull] ISettingsStore settingsStore, [NotNull] UserActivityMonitor activityMonitor,
            [NotNull] IThreading threading, [NotNull] IApplicationHost applicationHost, [NotNull] IWindowBranding windowBranding,
            [NotNull] IUIApplication uiApp, [Optional] IMainWindow mainWindow)
        {
            if (lifetime == null) throw new ArgumentNullException(nameof(lifetime));
            if (settingsStore == null) throw new ArgumentNullException(nameof(settingsStore));
            if (activityMonitor == null) throw new ArgumentNullException(nameof(activityMonitor));
            if (threading == null) throw new ArgumentNullException(nameof(threading));
            if (applicationHost == null) throw new ArgumentNullException(nameof(applicationHost));
            myLifetime = lifetime;
            myThreading = threading;
            myWindowBranding = windowBranding;
            myUiApp = uiApp;
            myMainWindow = mainWindow;
            myActivityTrackingMonitor = new GoogleActivityTrackingMonitor(
                applicationHost.HostProductInfo.ProductTechnicalName,
                applicationHost.HostProductInfo.Version, TrackingCode, PlatformLog.Instance,
                null);

            IContextBoundSettingsStoreLive store = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
            myTrackingState = store.GetValueProperty(lifetime, (ActivityTrackingSettings s) => s.State);
            // Starts false, so the monitor stays off until the flag below reports Allowed.
            myIsActive = new Property<bool> (lifetime, "IsActive", false);

            // Subscribed before the flow below is set up, so the value pushed from the stored
            // setting already reaches IsActiveChanged.
            myIsActive.Change.Advise(lifetime, IsActiveChanged);

            // Example: Unknown or Denied flows false into myIsActive, and Allowed flows true; the
            // binding lasts for the manager's whole lifetime.
            TrackingState.MakeFlag(lifetime, state => state == ActivityTrackingState.Allowed, "ActivityTrackingIsAllowed").FlowInto(lifetime, myIsActive);

            // A nested lifetime lets the prompt subscriptions end after one dialog without ending
            // the manager itself.
            LifetimeDefinition showDialogLifetimeDef = Lifetimes.Define(lifetime);
            // Each state value gets its own inner lifetime, so the subscription made while the
            // state is Unknown is dropped as soon as the state changes.
            TrackingState.ForEachValue(showDialogLifetimeDef.Lifetime, (lt, currentState) =>
            {
                if (currentState != ActivityTrackingState.Unknown)
                    return;
                activityMonitor.UserContextSwitch.Advise(lt, active =>
                {
                    if (!active)
                        return;
                    ShowDialog();
                    // Terminating right after queuing the dialog removes both subscriptions, so
                    // the prompt appears at most once per manager, whatever the user answers.
                    showDialogLifetimeDef.Terminate();
                });
            });
        }

        private void IsActiveChanged(PropertyChangedEventArgs<bool> args)
        {
            // A change that carries no new value counts as off.
            if (!args.HasNew || !args.New)
            {
                myActivityTrackingMonitor.TurnOff();
                return;
            }
            myActivityTrackingMonitor.TurnOn();
            // ourIsFirstRun is static, so the environment is reported only on the first activation
            // in the process, not on later re-enables or by other instances.
            if (ourIsFirstRun)
            {
                ourIsFirstRun = false;
                myActivityTrackingMonitor.TrackEnvironment();
            }
        }

        private static bool ourIsFirstRun = true;

        private void ShowDialog()
        {
            myThreading.ExecuteOrQueue(myLifetime, "ActivityTrackingManager.ShowFeedbackForm", () =>
            {
                using (var form = new ProductUsageFeedbackForm(myUiApp, myWindowBranding.WindowIcon.Value))
                {
                    // Any result other than OK leaves the stored state unchanged.
                    if (form.ShowDialog(myMainWindow.TryGetPrimaryWindow()) != DialogResult.OK) return;

                    // No answer writes Unknown, yes writes Allowed and no writes Denied; the write
                    // reaches myIsActive through the flag bound in the constructor.
                    if (!form.Participate.HasValue)
                        TrackingState.SetValue(ActivityTrackingState.Unknown);
                    else
                        TrackingState.SetValue(form.Participate.Value
                            ? ActivityTrackingState.Allowed
                            : ActivityTrackingState.Denied);
                }
            });
        }

        public IProperty<ActivityTrackingState> TrackingState => myTrackingState;

        public void TrackShowHelp(string keyword)
        {
            if (!myIsActive.Value) return;
            myActivityTrackingMonitor.TrackViewShown("HelpSystem", keyword);
        }

        public void TrackShowTutorial(string url)
        {
            if (!myIsActive.Value) return;
            myActivityTrackingMonitor.TrackViewShown("BuiltInTuturial", url);
        }

        public void RunAction(string action, string description)
        {
            if (!myIsActive.Value) return;
            myActivityTrackingMonitor.TrackViewShown("Action", action, description);
        }
    }
}
