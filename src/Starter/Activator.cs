/*
 * Turns on the zones the dotTrace viewer needs: the product zone, shared and activity-tracking
 * zones, source view, snapshot readers, timeline, profiler, remote, history, gateway and UI zones.
 * It lists each zone as one IActivate interface on a single activator class.
 */
using JetBrains.Application.Environment;
using JetBrains.Application.UI.ActionHandlersLocalization;
using JetBrains.Common.ActivityTracking;
using JetBrains.Common.SubsystemsManagement;
using JetBrains.Common.SystemModulesOptionsManager;
using JetBrains.Common.Util.Shell;
using JetBrains.Common.Util.Shell.Remoting.Zones;
using JetBrains.DotTrace.DalInterface.Zones;
using JetBrains.dotTrace.ShellBase.ProductZone;
using JetBrains.dotTrace.Snapshot.Performance.Interface;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.Common.DevenvGateway.Interface;
using JetBrains.Common.Timeline.Framework.Interface;
using JetBrains.Profiler.History.Zones;
using JetBrains.Profiler.Zones;
using JetBrains.SourceView.SourceServices.Interface;


namespace JetBrains.dotTrace.Starter
{
  /// <summary>
  /// Each IActivate interface names one zone to switch on, 16 in all. To add or drop a zone, you
  /// add or remove an interface here.
  /// </summary>
  [ZoneActivator]
  public class Activator :
    IActivate<IDotTraceProductZone>,
    IActivate<IDotCommonActivityTrackingZone>,
    IActivate<IDotCommonSharedZone>,
    IActivate<IDotCommonSourceViewZone>,
    IActivate<IDotTraceSnapshotReadersZone>,
    IActivate<ITimelineFrameworkZone>,
    IActivate<IDotCommonSystemModulesZone>,
    IActivate<ISubsystemsManagementZone>,
    IActivate<IPerformanceProfilerZone>,
    IActivate<IRemoteProfilerZone>,
    IActivate<IHistoryProfilerZone>,
    IActivate<IDevEnvGatewayZone>,
    IActivate<IWpfUIProfilerZone>,
    IActivate<IPerformanceSnapshotZone>,
    IActivate<IDotTraceZone>,
    IActivate<ILocalSideZone>
  {
    /// <summary>
    /// Returns true in every case, so all 16 listed zones are activated whenever this activator is
    /// consulted.
    /// </summary>
    public bool ActivatorEnabled() => true;
  }
}
