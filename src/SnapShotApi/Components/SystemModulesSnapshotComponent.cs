using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi.Components
{
  /// <summary>Tells a snapshot's calls of system modules from the user's own code. The system modules are those of
  /// <see cref="SystemModulesOptionsManager.SystemModulesOptionsManager"/>, kept in the settings.</summary>
  [SnapshotComponent]
  public class SystemModulesSnapshotComponent
  {
    private readonly PerformanceSnapshot mySnapshot;
    private readonly SystemModulesOptionsManager.SystemModulesOptionsManager myModules;

    public SystemModulesSnapshotComponent(PerformanceSnapshot snapshot, SystemModulesOptionsManager.SystemModulesOptionsManager modules)
    {
      mySnapshot = snapshot;
      myModules = modules;
    }

    /// <summary>Whether the function is the user's own: one of the snapshot's functions, not in a system module.</summary>
    public bool IsMyCode(FunctionId function)
    {
      var info = mySnapshot.GetFunction(function);
      return info != null && !myModules.IsSystemModule(info.Module);
    }
  }
}
