/*
 * Makes this activity tracking namespace require the common activity tracking zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.ActivityTracking;

namespace JetBrains.dotTrace.Viewer.ActivityTracking
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCommonActivityTrackingZone>
  {
  }
}
