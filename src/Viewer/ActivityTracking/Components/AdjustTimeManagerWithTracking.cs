/*
 * Reports each time-adjustment and restore operation as an AdjustTime action after the inherited
 * behaviour has run. Every override calls its base method first and then TrackAdjust, so an
 * operation that throws is not reported. The tracking manager is optional; without it the class
 * behaves exactly like the base. With ActivityTrackingManager, the report is dropped unless
 * tracking is allowed.
 */
using System;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Persistence;
using JetBrains.dotTrace.SnapShotViews.Performance.AdjustTime;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Settings;
using JetBrains.Application.StdApplicationUI;
using JetBrains.UI.StdApplicationUI;
using JetBrains.UI.Application;
using JetBrains.Application.UI.Progress;

namespace JetBrains.dotTrace.Viewer.ActivityTracking.Components
{
    [SnapshotComponent("Performance")]
    public class AdjustTimeManagerWithTracking : AdjustTimeManager
    {
        /// <summary>
        /// Null when no tracking manager is registered, which TrackAdjust checks before every
        /// report.
        /// </summary>
        [CanBeNull]
        private readonly IActivityTrackingManager myTrackingManager;

        public AdjustTimeManagerWithTracking([NotNull] GainManager gainManager, [NotNull] UITaskExecutor uiTaskExecutor,
            [NotNull] IMainWindow mainWindow, HelpSystem help, [CanBeNull, Optional] IActivityTrackingManager trackingManager, [NotNull] IWindowBranding windowBranding)
            : base(gainManager, uiTaskExecutor, mainWindow, help, windowBranding)
        {
            // help is not checked here and goes to the base constructor as given.
            if (gainManager == null) throw new ArgumentNullException(nameof(gainManager));
            if (uiTaskExecutor == null) throw new ArgumentNullException(nameof(uiTaskExecutor));
            if (mainWindow == null) throw new ArgumentNullException(nameof(mainWindow));
            if (windowBranding == null) throw new ArgumentNullException(nameof(windowBranding));
            myTrackingManager = trackingManager;
        }

        /// <summary>
        /// Every caller passes null, so the description sent with AdjustTime is always null.
        /// </summary>
        private void TrackAdjust(string description = null)
        {
            if (myTrackingManager != null)
                myTrackingManager.RunAction("AdjustTime", description);
        }

        public override void AdjustTimeOneInstance(ICallTreeNode<IMeasureNode> node, IState state)
        {
            // The report comes after the base call, so only adjustments that returned normally are
            // counted.
            base.AdjustTimeOneInstance(node, state);
            TrackAdjust(null);
        }

        public override void AdjustTimeAllInstances(ICallTreeNode<IMeasureNode> node, IState state)
        {
            base.AdjustTimeAllInstances(node, state);
            TrackAdjust(null);
        }

        public override void Restore(ICallTreeNode<IMeasureNode> node)
        {
            base.Restore(node);
            TrackAdjust(null);
        }

        public override void RemoveAdjustmentsUnderNode(ICallTreeNode<IMeasureNode> root)
        {
            base.RemoveAdjustmentsUnderNode(root);
            TrackAdjust(null);
        }

        /// <summary>
        /// Restore operations are reported under the same AdjustTime name as adjustments, so the
        /// two cannot be told apart in the data.
        /// </summary>
        public override void __RestoreWholeClass(ICallTreeNode<IMeasureNode> node)
        {
            base.__RestoreWholeClass(node);
            TrackAdjust(null);
        }

        public override void __RestoreById(ICallTreeNode<IMeasureNode> node)
        {
            base.__RestoreById(node);
            TrackAdjust(null);
        }

        /// <summary>
        /// Same pattern for the low-level adjustment step: all ten arguments go to the base
        /// unchanged, then one AdjustTime report is sent.
        /// </summary>
        public override void __DoAdjust(ICallTreeNode<IMeasureNode> node,
            IState state, ICallTreeNode<IMeasureNode> parent, ICallTreeNode<IMeasureNode> viewRoot, float ratio,
            bool isSingleInstance, bool isClass, bool needToRemoveOldData, bool isScopeTree, bool isFixedParent)
        {
            base.__DoAdjust(node, state, parent, viewRoot, ratio, isSingleInstance, isClass, needToRemoveOldData, isScopeTree, isFixedParent);
            TrackAdjust(null);
        }
    }
}
