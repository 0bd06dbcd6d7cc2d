using System.Collections.Generic;
using System.Linq;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi.Components
{
  /// <summary>The time adjustments of a snapshot: gains that scale the own time of one call, or of every call of a
  /// function (which replaces those of its calls). The call tree's times are recomputed from the times measured, up to the root, after each change.</summary>
  [SnapshotComponent]
  public class GainManager
  {
    private readonly PerformanceSnapshot mySnapshot;
    private readonly Dictionary<CallTreeNode, double> myOwnTimes = new Dictionary<CallTreeNode, double>();
    private readonly Dictionary<CallTreeNode, double> myNodeGains = new Dictionary<CallTreeNode, double>();
    private readonly Dictionary<int, double> myFunctionGains = new Dictionary<int, double>();

    public GainManager(PerformanceSnapshot snapshot)
    {
      mySnapshot = snapshot;
      RememberOwnTimes(snapshot.Root);
    }

    /// <summary>Raised after the times are recomputed.</summary>
    public event System.Action Changed;

    public bool HasGains { get { return myNodeGains.Count + myFunctionGains.Count > 0; } }

    /// <summary>Scales the own time of the call, or of every call of its function.</summary>
    public void SetGain(ICallTreeNode<IMeasureNode> node, double ratio, bool allInstances)
    {
      if (allInstances)
      {
        myFunctionGains[node.Data.FunctionId.Value] = ratio;
        foreach (var call in myNodeGains.Keys.Where(call => call.FunctionId.Value == node.Data.FunctionId.Value).ToList())
          myNodeGains.Remove(call);
      }
      else myNodeGains[(CallTreeNode) node] = ratio;
      Recompute();
    }

    /// <summary>Whether the call's time is adjusted, on its own or with its function.</summary>
    public bool IsAdjusted(ICallTreeNode<IMeasureNode> node)
    {
      return myNodeGains.ContainsKey((CallTreeNode) node) || myFunctionGains.ContainsKey(node.Data.FunctionId.Value);
    }

    /// <summary>Restores the measured time of the call and of its function's calls.</summary>
    public void RemoveGain(ICallTreeNode<IMeasureNode> node)
    {
      myNodeGains.Remove((CallTreeNode) node);
      myFunctionGains.Remove(node.Data.FunctionId.Value);
      Recompute();
    }

    /// <summary>Restores the measured times of the calls under the node, the node's own included.</summary>
    public void RemoveGainsUnder(ICallTreeNode<IMeasureNode> root)
    {
      foreach (var node in Subtree((CallTreeNode) root))
      {
        myNodeGains.Remove(node);
        myFunctionGains.Remove(node.FunctionId.Value);
      }
      Recompute();
    }

    /// <summary>Restores the measured times of the calls of the functions chosen.</summary>
    public void RemoveFunctionGains(System.Func<FunctionInfo, bool> which)
    {
      foreach (var id in myFunctionGains.Keys.Where(id => which(mySnapshot.GetFunction(new FunctionId(id)))).ToList())
        myFunctionGains.Remove(id);
      Recompute();
    }

    public void RemoveAllGains()
    {
      myNodeGains.Clear();
      myFunctionGains.Clear();
      Recompute();
    }

    private void RememberOwnTimes(CallTreeNode node)
    {
      myOwnTimes[node] = node.TotalTime - node.Children.Sum(child => child.TotalTime);
      foreach (var child in node.Children) RememberOwnTimes(child);
    }

    private void Recompute()
    {
      foreach (var thread in mySnapshot.Root.Children) Recompute(thread);
      mySnapshot.Root.TotalTime = mySnapshot.Root.Children.Sum(thread => thread.TotalTime);
      if (Changed != null) Changed();
    }

    private double Recompute(CallTreeNode node)
    {
      double gain, functionGain;
      var own = myOwnTimes[node];
      if (myNodeGains.TryGetValue(node, out gain)) own *= gain;
      if (node.FunctionId.Value != 0 && myFunctionGains.TryGetValue(node.FunctionId.Value, out functionGain)) own *= functionGain;
      return node.TotalTime = own + node.Children.Sum(child => Recompute(child));
    }

    private static IEnumerable<CallTreeNode> Subtree(CallTreeNode node)
    {
      return new[] {node}.Concat(node.Children.SelectMany(Subtree));
    }
  }
}
