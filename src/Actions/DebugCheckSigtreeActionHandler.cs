/*
 * Debug action that walks the current performance snapshot's signature tree depth-first. For each
 * node with a real metadata id, it loads all call tree nodes for that id and prints the count and
 * any class names to the console. It is enabled only when the data context holds a
 * PerformanceSnapshot, and Execute checks this again because it reads the context anew.
 */
using System;
using System.Collections.Generic;

using JetBrains.ActionManagement;
using JetBrains.dotTrace.Actions;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.SignatureTree;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.Profiler.Snapshot.Interface.Section;
using JetBrains.Profiler.Snapshot.Performance.Interface.Section.CallTree;
using JetBrains.UI.CommonDialogs;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class DebugCheckSigtreeActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      PerformanceSnapshot host = context.GetData(DataConstants.Snapshot) as PerformanceSnapshot;
      return host != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      PerformanceSnapshot host = context.GetData(DataConstants.Snapshot) as PerformanceSnapshot;
      if (host != null)
      {
        SignatureTreeConstructor constructor = host.SigTree;

        ExploreNode(constructor.GetTree().Root, host);
      }
    }

    /// <summary>
    /// Recursive pre-order walk: each node is checked before its children are visited, and only
    /// non-leaf class nodes print their name, so leaf nodes are loaded but never named.
    /// </summary>
    private static void ExploreNode(ISignatureTreeNode node, PerformanceSnapshot host)
    {
      MetadataId id = node.MetadataId;
      // Root and invalid ids are skipped, so only real metadata entries cause a load.
      if (!MetaDataEx.IsRoot(id) && !MetaDataEx.IsInvalid(id))
        IsAchievable(id, host);

      if (!node.IsLeaf())
      {
        if (node.IsClass)
        {
          Console.WriteLine(node.Name);
        }

        foreach (ISignatureTreeNode childrenNode in node.GetChildrenNodes())
          ExploreNode(childrenNode, host);
      }        
    }

    /// <summary>
    /// Returns nothing; it only loads every call tree node stored for the id and prints how many
    /// were found.
    /// </summary>
    private static void IsAchievable(MetadataId id, PerformanceSnapshot host)
    {
      List<ICallTreeSectionNode> nodes = host.LoadAllNodes(id);
      Console.WriteLine("Loaded " + nodes.Count + " nodes");
    }
  }
}
