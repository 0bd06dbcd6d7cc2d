using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi.Nodes
{
  public static class NodeLogic
  {
    public static FunctionId FId(ICallTreeNode<IMeasureNode> node) { return node.Data.FunctionId; }

    /// <summary>Whether the id names none of the snapshot's functions: a node the viewer makes, a thread or the all-threads root.</summary>
    public static bool IsSynthetic(this FunctionId id) { return id.Value == 0; }
  }
}
