/*
 * Opens a call-tree tab for the node found at a section offset the user types as "offset/section".
 * Execute parses both parts, loads the call-tree node from the snapshot and passes it to the
 * static Execute. That overload wraps the node as a tree node and asks the CallTreeNodeTabFactory
 * for a tab root under the current root.
 */
using System;
using System.Globalization;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.Snapshot.Performance.Interface.Section.CallTree;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.Application.Components;
using JetBrains.Util;
using DataConstants = JetBrains.dotTrace.SnapShotApi.Performance.DataConstants;
using ModelDataConstants = JetBrains.dotTrace.SnapShotViews.Model.DataConstants;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class OpenByNodeOffsetActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // The validator returns null for accepted text and an error message for empty text.
      var form = context.GetComponent<PromptWinFormHelper>().GetForm("Find Function by Section Offset", "Offset/Section", String.Empty, s => s.Length > 0 ? null : "The string must not be empty.");
      if (!form.ShowDialog()) return;

      var offsetSection = form.Value.Split(new[] { '/' });
      // The offset is read as hex and the section as decimal: "1A2F/3" gives offset 0x1A2F = 6703
      // and section 3.
      var offsetParsed = long.TryParse(offsetSection[0], NumberStyles.HexNumber, null, out var offset);
      int section = 0;
      // The && short-circuits, so offsetSection[1] is read only when a '/' was typed; text after a
      // second '/' is ignored.
      var sectionParsed = offsetSection.Length > 1 && int.TryParse(offsetSection[1], out section);
      
      if (!offsetParsed || !sectionParsed)
      {
        MessageBox.ShowError("Parameters are not parseable", "");
        return;
      }

      // The context's snapshot must be a PerformanceSnapshot, or this cast throws.
      var snapshot = (PerformanceSnapshot) context.GetData(DataConstants.Snapshot);
      var callOffset = CallTreeSectionOffset.Construct(offset, section);
      var callTreeNode = snapshot.LoadFunctionNode(callOffset);
      Execute(callTreeNode, context);
    }

    /// <summary>
    /// Returns without opening anything if the tree node or root is missing or the factory declines
    /// to create a root for them.
    /// </summary>
    static void Execute(CallTreeSectionNode node, IDataContext context)
    {
      var snapshot = (PerformanceSnapshot) context.GetData(DataConstants.Snapshot);
      var tabManager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
      var factory = tabManager.GetFactory<CallTreeNodeTabFactory>();

      var treeNode = SnapshotTreeNode.CreateNode(new[] { node }, snapshot);
      // The root comes from the data context's RootNodeProvider; the ?. yields null when there is
      // no provider, which ends the method at the next check.
      var rootNodeProvider = context.GetData(ModelDataConstants.RootNodeProvider);
      var root = rootNodeProvider?.Root;

      if (treeNode == null || root == null || !factory.CanCreateRoot(treeNode, root)) return;
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      var createRoot = factory.CreateRoot(treeNode, root, view, false);
      // A tab is created only when the factory actually returns a root.
      if (createRoot != null) tabManager.CreateTab(createRoot);
    }
  }
}
