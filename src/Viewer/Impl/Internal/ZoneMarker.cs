/*
 * Zone marker making this internal namespace require the internal visibility zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotTrace.Viewer.Impl.Internal
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IInternalVisibilityZone> {}
}
