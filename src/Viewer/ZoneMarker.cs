/*
 * Zone marker declaring that this namespace requires the dotTrace product, common system modules
 * and viewer opener zones.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotTrace.Viewer
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ShellBase.ProductZone.IDotTraceProductZone>, IRequire<Common.SystemModulesOptionsManager.IDotCommonSystemModulesZone>, IRequire<Common.Util.Shell.IViewerOpenerZone>
  {
  }
}
