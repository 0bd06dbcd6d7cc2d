/*
 * Settings key that stores the activity-tracking choice as a single State entry, which defaults to
 * NotSet.
 */
using System.Reflection;
using JetBrains.Application.Settings;
using JetBrains.dotTrace.ShellBase;

namespace JetBrains.dotTrace.ActivityTracking.Components
{
  [SettingsKey(typeof(Missing), "ActivityTrackingSettings")]
  public class ActivityTrackingSettings
  {
    [SettingsEntry(ActivityTrackingState.NotSet, "State")]
    public readonly ActivityTrackingState State;
  }
}
