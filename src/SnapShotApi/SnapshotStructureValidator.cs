using System.Linq;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi
{
  /// <summary>Whether the snapshot's structure holds together, so that it can be shown and saved.</summary>
  public interface ISnapshotStructureValidator
  {
    bool IsSnapshotValid { get; }
  }

  /// <summary>A call tree is valid when each call names a function of the snapshot and takes no more time than its caller.</summary>
  [SnapshotComponent]
  public class SnapshotStructureValidator : ISnapshotStructureValidator
  {
    private readonly PerformanceSnapshot mySnapshot;

    public SnapshotStructureValidator(PerformanceSnapshot snapshot)
    {
      mySnapshot = snapshot;
      IsSnapshotValid = snapshot.Root.Children.All(IsValid);
    }

    public bool IsSnapshotValid { get; private set; }

    private bool IsValid(CallTreeNode caller)
    {
      return caller.Children.All(node => mySnapshot.GetFunction(node.FunctionId) != null && node.TotalTime <= caller.TotalTime && IsValid(node));
    }
  }
}
