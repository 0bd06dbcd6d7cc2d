/*
 * Declares the stored settings key for activity tracking, with a single State entry that stays
 * NotConfigured until a choice is saved.
 */
using System.Reflection;
using JetBrains.Application.Settings;
using JetBrains.DotTrace.Features.ActivityTracking;

namespace JetBrains.dotTrace.Viewer.ActivityTracking.Components
{
  [SettingsKey(typeof(Missing), "ActivityTrackingSettings")]
  public class ActivityTrackingSettings
  {
    [SettingsEntry(ActivityTrackingState.NotConfigured, "State")]
    public readonly ActivityTrackingState State;
  }
}
