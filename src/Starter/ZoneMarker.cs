/*
 * Marks this namespace's components as requiring the dotTrace environment zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotTrace.BuildScript;


namespace JetBrains.dotTrace.Starter
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotTraceEnvironmentZone>
  {
  }
}
