/*
 * Lets the user add the focused method or its class to, or remove the method from, the
 * line-by-line profiling filter of the snapshot's schedule manager. A shared base class resolves
 * the focused function's signature and an available LineByLineScheduleManager. Each handler
 * enables itself from what the filter already contains; on execute it edits the filter and then
 * refreshes either the focused node or the whole tree.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.LineByLineScheduling;
using JetBrains.dotTrace.TreeModelApi;

#nullable enable

namespace JetBrains.dotTrace.Actions.InjectionFilters
{
  public class LineLevelProfilingChecker
  {
    /// <summary>
    /// Returns true only when both outputs are set: sig needs a focused call-tree node whose
    /// function id is not synthetic, and mgr needs the snapshot to provide a schedule manager whose
    /// IsAvailable is true; otherwise the unset output stays null.
    /// </summary>
    protected bool CheckPreconditions(IDataContext context, out FunctionSignature? sig,
      out LineByLineScheduleManager? mgr)
    {
      sig = null;
      mgr = null;

      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);

      if (snapshot != null && node != null && node.Data != null)
      {
        if (node.Data is ICallTreeNode<IMeasureNode> fnode)
          if (!NodeLogic.FId(fnode).IsSynthetic())
            sig = fnode.Signature;

        // The manager is looked up even when no signature was found, but the method still returns
        // false in that case.
        mgr = snapshot.ComponentContainer.TryGetComponent<LineByLineScheduleManager>();
        mgr = mgr != null && mgr.IsAvailable ? mgr : null;
      }

      return sig != null && mgr != null;
    }

    protected void UpdateActiveNode(IDataContext context)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);

      if (view != null && node != null)
      {
        // Only the focused node is refreshed in the view, not the whole tree.
        view.UpdateNode(node);
      }
    }
  }

  [ActionHandler]
  public class LineLevelProfilingActionHandler : LineLevelProfilingChecker, IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Enabled only when neither the method nor its declaring class is already in the filter.
      return CheckPreconditions(context, out var sig, out var mgr) &&
        !mgr.IsInLineByLineFilter(sig) && !mgr.IsInLineByLineFilter(sig.ClassSignature);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
    }
  }

  [ActionHandler]
  public class AddMethodToFilterPatternActionHandler : LineLevelProfilingChecker, IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return CheckPreconditions(context, out var sig, out var mgr) &&
        !mgr.IsInLineByLineFilter(sig);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      if (CheckPreconditions(context, out var sig, out var mgr))
      {
        mgr.AddMethod(sig);
      }


      // The node is refreshed even when the preconditions failed and nothing was added.
      UpdateActiveNode(context);
    }
  }

  [ActionHandler]
  public class AddClassToFilterPatternActionHandler : LineLevelProfilingChecker, IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return CheckPreconditions(context, out var sig, out var mgr) &&
        !mgr.IsInLineByLineFilter(sig.ClassSignature);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      if (CheckPreconditions(context, out var sig, out var mgr))
      {
        mgr.AddClass(sig.ClassSignature);
      }


      // After a class is added the whole tree is updated, not just the focused node.
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      view.UpdateTree();
    }
  }

  [ActionHandler]
  public class RemoveMethodFromFilterPatternActionHandler : LineLevelProfilingChecker, IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Removal is offered only when IsInLineByLineFilter reports the method's own signature.
      return CheckPreconditions(context, out var sig, out var mgr) &&
        mgr.IsInLineByLineFilter(sig);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      if (CheckPreconditions(context, out var sig, out var mgr))
      {
        mgr.RemoveMethod(sig);
      }


      // As with adding, the focused node is refreshed whether or not a method was removed.
      UpdateActiveNode(context);
    }
  }
}
