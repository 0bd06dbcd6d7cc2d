/*
 * Extends AdjustTimeManager so that each adjust, restore or remove-adjustment operation is also
 * reported as an "AdjustTime" action to the activity-tracking manager. Every override calls the
 * base implementation first and reports afterwards. If the base throws, nothing is reported. The
 * tracking manager drops the report when tracking is not active.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Parts;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Persistence;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.AdjustTime;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.DPA;
using JetBrains.UI.Application;
using JetBrains.UI.Application.Progress;

namespace JetBrains.dotTrace.ActivityTracking.Components
{
  [SnapshotComponent("Performance")]
  public class AdjustTimeManagerWithTracking : AdjustTimeManager
  {
    /// <summary>
    /// Never null after construction, because the constructor rejects a null argument.
    /// </summary>
    private readonly IActivityTrackingManager myTrackingManager;

    /// <summary>
    /// help is the only argument not checked for null and is passed to the base as is.
    /// </summary>
    public AdjustTimeManagerWithTracking(
      [NotNull] GainManager gainManager,
      [NotNull] UITaskExecutor uiTaskExecutor,
      [NotNull] IMainWindow mainWindow,
      HelpSystem help,
      [NotNull] IActivityTrackingManager trackingManager,
      [NotNull] IApplicationDescriptor product) :
      base(gainManager, uiTaskExecutor, mainWindow, help, product)
    {
      // These checks run after the base constructor has already received the same arguments, so a
      // null fails here only once base construction has finished.
      if (gainManager == null)
        throw new ArgumentNullException("gainManager");
      if (uiTaskExecutor == null)
        throw new ArgumentNullException("uiTaskExecutor");
      if (mainWindow == null)
        throw new ArgumentNullException("mainWindow");
      if (trackingManager == null)
        throw new ArgumentNullException("trackingManager");
      if (product == null)
        throw new ArgumentNullException("product");

      myTrackingManager = trackingManager;
    }

    /// <summary>
    /// description defaults to null, and every override here calls it without one, so each report
    /// carries a null description.
    /// </summary>
    private void TrackAdjust(string description = null)
    {
      if (myTrackingManager != null)
        myTrackingManager.RunAction("AdjustTime", description);
    }

    /// <summary>
    /// Reports after the base has adjusted the single instance of node; state is not passed to
    /// tracking.
    /// </summary>
    public override void AdjustTimeOneInstance(ICallTreeNode<IMeasureNode> node, IState state)
    {
      base.AdjustTimeOneInstance(node, state);
      TrackAdjust();
    }

    public override void AdjustTimeAllInstances(ICallTreeNode<IMeasureNode> node, IState state)
    {
      base.AdjustTimeAllInstances(node, state);
      TrackAdjust();
    }

    public override void Restore(ICallTreeNode<IMeasureNode> node)
    {
      base.Restore(node);
      TrackAdjust();
    }

    public override void RemoveAdjustmentsUnderNode(ICallTreeNode<IMeasureNode> root)
    {
      base.RemoveAdjustmentsUnderNode(root);
      TrackAdjust();
    }

    public override void __RestoreWholeClass(ICallTreeNode<IMeasureNode> node)
    {
      base.__RestoreWholeClass(node);
      TrackAdjust();
    }

    public override void __RestoreById(ICallTreeNode<IMeasureNode> node)
    {
      base.__RestoreById(node);
      TrackAdjust();
    }

    /// <summary>
    /// Every parameter goes to the base unchanged; ratio and the flags shape only the base's
    /// adjustment, not what is reported.
    /// </summary>
    public override void __DoAdjust(ICallTreeNode<IMeasureNode> node, IState state, ICallTreeNode<IMeasureNode> parent,
                                       ICallTreeNode<IMeasureNode> viewRoot, float ratio, bool isSingleInstance, bool isClass,
                                       bool needToRemoveOldData, bool isScopeTree, bool isFixedParent)
    {
      base.__DoAdjust(node, state, parent, viewRoot, ratio, isSingleInstance, isClass,
                      needToRemoveOldData, isScopeTree, isFixedParent);
      TrackAdjust();
    }
  }
}
