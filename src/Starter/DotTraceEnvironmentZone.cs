using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotTrace.BuildScript
{
  /// <summary>The zone of the viewer's own components, active wherever the viewer runs.</summary>
  public interface IDotTraceEnvironmentZone : IZone
  {
  }
}
