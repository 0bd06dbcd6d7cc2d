using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi.Components
{
  /// <summary>Tells a snapshot's calls of system modules from the user's own code. The system modules are the lines of
  /// resources/SystemModules.txt, shipped with the viewer: a module name, or a prefix ending in '*'.</summary>
  [SnapshotComponent]
  public class SystemModulesSnapshotComponent
  {
    private static readonly string[] ourModules = ReadModules();
    private readonly PerformanceSnapshot mySnapshot;

    public SystemModulesSnapshotComponent(PerformanceSnapshot snapshot)
    {
      mySnapshot = snapshot;
    }

    public static bool IsSystemModule(string module)
    {
      return ourModules.Any(name => name.EndsWith("*") ? module.StartsWith(name.TrimEnd('*')) : module == name);
    }

    /// <summary>Whether the function is the user's own: one of the snapshot's functions, not in a system module.</summary>
    public bool IsMyCode(FunctionId function)
    {
      var info = mySnapshot.GetFunction(function);
      return info != null && !IsSystemModule(info.Module);
    }

    private static string[] ReadModules()
    {
      using (var stream = typeof(SystemModulesSnapshotComponent).Assembly.GetManifestResourceStream("JetBrains.dotTrace.resources.SystemModules.txt"))
      using (var reader = new StreamReader(stream))
      {
        var lines = new List<string>();
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
          if (line.Trim().Length > 0) lines.Add(line.Trim());
        return lines.ToArray();
      }
    }
  }
}
