/*
 * Wires the Adjust Time submenu to the snapshot's AdjustTimeManager. On each update and each run,
 * a command reads the focused call and the snapshot from the data context. It finds the manager as
 * a component of that snapshot. It is enabled only when both exist and its own check passes: the
 * two adjusting commands keep the base check, while the restoring commands ask the GainManager
 * instead. AdjustedTimesPresentation forwards the GainManager's Changed event to the presentation
 * for the snapshot's lifetime, so each change a command makes is shown again in the active view.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotViews.Model.PresentationManager;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Persistence;
using JetBrains.dotTrace.SnapShotViews.Model;

namespace JetBrains.dotTrace.SnapShotViews.Performance.AdjustTime
{
  /// <summary>The Adjust Time submenu of the Edit menu.</summary>
  [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "Adjust Time")]
  public class AdjustTimeGroupActionHandler : IAction
  {
    /// <summary>
    /// The body is empty because the parameters are what list the submenu's actions, with the
    /// separator between the adjusting and the restoring commands.
    /// </summary>
    public AdjustTimeGroupActionHandler(AdjustTimeOneInstanceAction oneInstance, AdjustTimeAllInstancesAction allInstances, Separator s1, RestoreTimeAction restore, RemoveAdjustmentsUnderNodeAction removeUnder)
    {
    }
  }

  /// <summary>Has the active view show the times anew after each change of the adjustments.</summary>
  [SnapshotComponent]
  public class AdjustedTimesPresentation
  {
    public AdjustedTimesPresentation(Lifetime lifetime, GainManager gains, IPresentationManager presentation)
    {
      // The delegate is kept in a local so that the same delegate that was added is removed when
      // the lifetime ends; after that the GainManager no longer calls into the presentation.
      System.Action changed = presentation.OnPresentationChanged;
      gains.Changed += changed;
      lifetime.AddAction(() => gains.Changed -= changed);
    }
  }

  /// <summary>An adjust-time command on the focused call of a function, in the active view of a snapshot.</summary>
  public abstract class AdjustTimeActionBase : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      var manager = Manager(context);
      // A missing focused node or a snapshot without an AdjustTimeManager disables every command
      // before the subclass's IsEnabled is asked.
      return node != null && manager != null && IsEnabled(manager, node.Data);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // The focused node and the manager are read again here, as Update found them. The view is
      // passed as null when the active view is not an IState.
      Execute(Manager(context), context.GetData(UIModelDataConstants.FocusedNodeProvider).Data, context.GetData(PerformanceDataConstants.SnapshotView) as IState);
    }

    /// <summary>
    /// The adjusting commands are enabled when the function of the focused call reports
    /// IsProcessable.
    /// </summary>
    protected virtual bool IsEnabled(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node) { return NodeLogic.FId(node).IsProcessable(); }
    protected abstract void Execute(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node, IState view);

    /// <summary>
    /// Gives null when the context has no snapshot or the snapshot has no AdjustTimeManager
    /// component.
    /// </summary>
    private static AdjustTimeManager Manager(IDataContext context)
    {
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      return snapshot == null ? null : snapshot.ComponentContainer.TryGetComponent<AdjustTimeManager>();
    }
  }

  [Action("Adjust Time of This Call...")]
  public class AdjustTimeOneInstanceAction : AdjustTimeActionBase
  {
    protected override void Execute(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node, IState view) { manager.AdjustTimeOneInstance(node, view); }
  }

  [Action("Adjust Time of All Calls of the Function...")]
  public class AdjustTimeAllInstancesAction : AdjustTimeActionBase
  {
    protected override void Execute(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node, IState view) { manager.AdjustTimeAllInstances(node, view); }
  }

  [Action("Restore Time")]
  public class RestoreTimeAction : AdjustTimeActionBase
  {
    /// <summary>
    /// Enabled only on a call that the GainManager reports as adjusted.
    /// </summary>
    protected override bool IsEnabled(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node) { return manager.GainManager.IsAdjusted(node); }

    protected override void Execute(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node, IState view)
    {
      manager.Restore(node);
    }
  }

  [Action("Remove Adjustments Under the Call")]
  public class RemoveAdjustmentsUnderNodeAction : AdjustTimeActionBase
  {
    /// <summary>
    /// Enabled whenever the snapshot has any gains at all, whether or not one lies under the
    /// focused call.
    /// </summary>
    protected override bool IsEnabled(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node) { return manager.GainManager.HasGains; }

    protected override void Execute(AdjustTimeManager manager, ICallTreeNode<IMeasureNode> node, IState view)
    {
      manager.RemoveAdjustmentsUnderNode(node);
    }
  }
}
