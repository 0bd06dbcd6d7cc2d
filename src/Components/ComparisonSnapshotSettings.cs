/*
 * Declares a settings key, registered as a shell component, that holds one boolean entry.
 */
#region

using System.Reflection;
using JetBrains.Application;
using JetBrains.Application.Settings;

#endregion

namespace JetBrains.dotTrace.Components
{
  [ShellComponent]
  [SettingsKey(typeof (Missing), "ComparisonSnapshotSettings")]
  public class ComparisonSnapshotSettings
  {
    /// <summary>
    /// The first argument makes true the default value when nothing is stored.
    /// </summary>
    [SettingsEntry(true, "ShowOpenViewsAndRunAgainWarning")]
    public readonly bool ShowOpenViewsAndRunAgainWarning;
  }
}
