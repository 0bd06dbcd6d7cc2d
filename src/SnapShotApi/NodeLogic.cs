using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi
{
  public static class NodeLogic
  {
    /// <summary>The function of the call; none for a thread or the all-threads root.</summary>
    public static FunctionId FId(ICallTreeNode<IMeasureNode> node) { return node.Data.FunctionId; }

    /// <summary>Whether the id names a function, which the commands on a function work on.</summary>
    public static bool IsProcessable(this FunctionId id) { return id.Value != 0; }
  }
}
