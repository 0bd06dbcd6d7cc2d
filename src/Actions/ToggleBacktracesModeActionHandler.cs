/*
 * Action handlers for the snapshot viewer, each pairing an Update that sets enabled or checked
 * state with an Execute that performs the action. The backtrace toggle reads and flips
 * ShowRelativeBacktraces on the shell's IFiltersManager, so the checkmark and the setting stay in
 * step. The new-tab handlers share OpenCalleePageActionBase, whose Update and Execute both take
 * the current PerformanceSnapshot, the focused node and the tree root from the data context and
 * ask the call-tree tab factory whether a tab can be rooted there. Execute then builds that root
 * and passes it to the PerformanceTabManager. The open-snapshot handler shows a file dialog and
 * hands the chosen path to SnapShotUtil.Open.
 */
using System;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.UI.Actions;
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.ComponentModel;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.Util;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.dotTrace.SnapShotViews.Performance.Views;

namespace JetBrains.dotTrace.Actions {
  [ActionHandler]
  public class ToggleBacktracesModeActionHandler : IActionHandler {
    /// <summary>
    /// The presentation is cast to CheckedActionPresentation so the menu item shows a checkmark
    /// matching the current setting; returning true keeps it enabled.
    /// </summary>
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
      IFiltersManager manager = Shell.Instance.GetComponent<IFiltersManager>();
      ((CheckedActionPresentation) presentation).Checked = manager.ShowRelativeBacktraces;
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute) {
      IFiltersManager manager = Shell.Instance.GetComponent<IFiltersManager>();
      // Update reads this same property, so the checkmark follows the new value the next time the
      // action is updated.
      manager.ShowRelativeBacktraces = !manager.ShowRelativeBacktraces;
    }
  }

  [ActionHandler]
  public class ThrowExceptionActionHandler : IActionHandler {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute) {
    }

    /// <summary>
    /// Builds a pair of the exception type's name and an action that throws a fresh T and logs it
    /// through Logger instead of letting it escape; the new() constraint is what allows
    /// constructing T.
    /// </summary>
    private Pair<string, Action> CreateItem<T>() where T:Exception, new() {
      return Pair.Of<string, Action>(typeof (T).Name, () => {
                                                        try {
                                                          throw new T();
                                                        } catch (Exception ex) {
                                                          Logger.LogException(ex);
                                                        }
                                                      });
    }
  }

  public abstract class OpenCalleePageActionBase : IActionHandler {
    public abstract bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);
    public abstract void Execute(IDataContext context, DelegateExecute nextExecute);

    /// <summary>
    /// The merge flag is not read here, so the merged and plain variants are enabled under the same
    /// conditions. A null snapshot passes through the cast and is rejected by the check below,
    /// along with a missing focused node or root.
    /// </summary>
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate, bool merge) {
      ISnapshotManager snapshotManager = Shell.Instance.GetComponent<ISnapshotManager>();
      PerformanceSnapshot snapshot = (PerformanceSnapshot) snapshotManager.CurrentSnapshot.Value;
      var rootNodeProvider = context.GetData(DataConstants.RootNodeProvider);
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      var root = rootNodeProvider != null ? rootNodeProvider.Root : null;
      if (snapshot != null && node != null && root != null) {
        var manager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
        CallTreeNodeTabFactory factory = manager.GetFactory<CallTreeNodeTabFactory>(PerformanceTabManager.CallTreeTabRootFactoryKey);
        // The as cast yields null when the focused data is not a call-tree node over IMeasureNode.
        ICallTreeNode<IMeasureNode> actionNode = node.Data as ICallTreeNode<IMeasureNode>;
        return factory.CanCreateRoot(actionNode, root);
      }
      return false;
    }

    /// <summary>
    /// Static and shared by the derived handlers, which differ only in the merged flag. It repeats
    /// the factory check from Update because the context may have changed between update and
    /// execution.
    /// </summary>
    protected static void Execute(bool merged, [NotNull] IDataContext context) {
      ISnapshotManager snapshotManager = Shell.Instance.GetComponent<ISnapshotManager>();
      PerformanceSnapshot snapshot = (PerformanceSnapshot) snapshotManager.CurrentSnapshot.Value;
      PerformanceTabManager manager = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
      CallTreeNodeTabFactory factory = manager.GetFactory<CallTreeNodeTabFactory>(PerformanceTabManager.CallTreeTabRootFactoryKey);
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      var root = context.GetData(DataConstants.RootNodeProvider);
      var rootNode = root != null ? root.Root : null;
      var actionNode = (ICallTreeNode<IMeasureNode>) (node != null ? node.Data : null);
      if (actionNode != null && rootNode != null && factory.CanCreateRoot(actionNode, rootNode)) {
        // A multi-root tree cannot be opened merged. For example, the merged handler used on a
        // MultirootNode root still opens a plain tab.
        if (rootNode is MultirootNode) merged = false;
        ISnapshotView snapshotView = context.GetData(PerformanceDataConstants.SnapshotView);
        ITabRoot tabRoot = factory.CreateRoot(actionNode, rootNode, snapshotView, merged);
        // CreateRoot may return null, in which case no tab is opened.
        if (tabRoot != null) {
          manager.CreateTab(tabRoot);
        }
      }
    }
  }

  [ActionHandler]
  public class OpenSpecialActionHandler : OpenCalleePageActionBase {
    public override void Execute(IDataContext context, DelegateExecute nextExecute) {
    }

    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
      return this.Update(context, presentation, nextUpdate, false);
    }
  }

  [ActionHandler]
  public class OpenNewTabActionHandler : OpenCalleePageActionBase {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
      return this.Update(context, presentation, nextUpdate, false);
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute) {
      Execute(false, context);
    }
  }

  [ActionHandler]
  public class OpenNewTabMergedActionHandler : OpenCalleePageActionBase {
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
      return this.Update(context, presentation, nextUpdate, true);
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute) {
      Execute(true, context);
    }
  }

  /// <summary>
  /// Registered under two action ids so the menu and the toolbar use the same handler.
  /// </summary>
  [ActionHandler("OpenSnapshot", "OpenSnapshotForToolbar")]
  public class OpenSnapshotAction : IActionHandler {
    public const string Id = "OpenSnapshot";

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute) {
      // CheckFileExists makes the dialog refuse a name that does not exist, and the filter comes
      // from the snapshot manager.
      using (var dialog = new System.Windows.Forms.OpenFileDialog {Filter = Shell.Instance.GetComponent<ISnapshotManager>().OpenFilter, CheckFileExists = true}) {
        // The main window owns the dialog, so it is modal over the viewer. Cancelling returns
        // without opening anything.
        if (dialog.ShowDialog(JetBrains.UI.Application.UIApplicationShell.Instance.MainWindow) == System.Windows.Forms.DialogResult.OK) {
          JetBrains.dotTrace.Impl.SnapShotUtil.Open(Shell.Instance.GetComponent<ISnapshotManager>(), Shell.Instance.GetComponent<IThreading>(),
            Shell.Instance.GetComponent<LaunchingServices.StrategyConstants>(), FileSystemPath.Parse(dialog.FileName), false);
        }
      }
    }
  }
}
