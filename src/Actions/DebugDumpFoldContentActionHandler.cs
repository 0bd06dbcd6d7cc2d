/*
 * Debug action that prints every entry of a call tree structure provider's fold content map to the
 * console, as pairs of section offset and node signature. It is enabled only when the current
 * snapshot view is a tree view whose structure provider is a CallTreeStructureProvider.
 */
using System;

using JetBrains.ActionManagement;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TreeViews;
using JetBrains.dotTrace.SnapShotViews.Performance.Views;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class DebugDumpFoldContentActionHandler : IActionHandler
  {
    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var treeView = context.GetData(PerformanceDataConstants.SnapshotView) as SnapshotTreeViewBase;
      return treeView != null && treeView.TreeStructureProvider is CallTreeStructureProvider;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var treeView = context.GetData(PerformanceDataConstants.SnapshotView) as SnapshotTreeViewBase;
      if (treeView != null)
      {
        var foldedProvider = treeView.TreeStructureProvider as CallTreeStructureProvider;
        if (foldedProvider != null)
        {
          Console.WriteLine("-- Dump of the fold content --");
          // Each key is looked up again in the map to get its node, and a line shows the key's
          // Offset value followed by that node's Signature.
          foreach (var offset in foldedProvider.myFoldContentMap.Keys)
          {
            var node = foldedProvider.myFoldContentMap[offset];
            Console.WriteLine("{0} -> {1}", offset.Offset, node.Signature);
          }
        }
      }
      else
      {
        // This box appears only when the context holds no tree view; a tree view with another
        // provider type returns without any message.
        MessageBox.ShowInfo("Current view does not provide Folding facility", "Failed to get folding provider");
      }
    }

    #endregion
  }
}
