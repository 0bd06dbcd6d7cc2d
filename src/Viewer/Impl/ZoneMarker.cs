/*
 * Zone marker making this namespace require the shared common-utilities shell zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotTrace.Viewer.Impl
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<JetBrains.Common.Util.Shell.IDotCommonSharedZone>
  {
  }
}
