/*
 * Ties the statistics components in this namespace to the common activity tracking zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.ActivityTracking;

namespace JetBrains.dotTrace.Viewer.Components.Statistics
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCommonActivityTrackingZone>
  {
  }
}
