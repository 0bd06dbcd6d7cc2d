/*
 * Builds and shows a popup that lets the user choose what to compare the active performance view
 * with: another local tab or a view from a remote snapshot instance. Compare stores the snapshot's
 * tab manager in myTabMgr, which the collectors, menu callbacks and tab creation all read, so
 * Compare must run first. Choosing an item builds a diff tab root through DiffTabFactory and opens
 * it as a sourceless tab. A remote choice first loads the other snapshot aside and closes it when
 * the diff tab closes. If nothing can be offered, the user is asked whether to open another
 * snapshot instead.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Progress;
using JetBrains.CommonControls;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Resources;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.UI.BusinessLogic;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.dotTrace.ViewingServices.MultiView;
using JetBrains.Threading;
using JetBrains.UI.Application;
using JetBrains.UI.Application.Progress;
using JetBrains.UI.Icons;
using JetBrains.UI.PopupMenu;
using JetBrains.UI.RichText;
using JetBrains.Util;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.SnapshotsManagement;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent]
  public class ComparisonSnapshot
  {
    private readonly ActionManager myActionManager;
    private readonly ISnapshotManager mySnapshotManager;
    private readonly JetPopupMenus myJetPopupMenus;
    private readonly RemoteInstancesManager myRemoteInstancesManager;
    private readonly IThreading myThreading;
    private readonly UITaskExecutor myExecutor;
    /// <summary>
    /// Set on each Compare call and read later by the menu callbacks; a second Compare before an
    /// item is chosen replaces it.
    /// </summary>
    private PerformanceTabManager myTabMgr;
    private const string cOtherSnapshotQuestion = "This is the only open snapshot and you don't have any other tabs." + " Do you want to open a snapshot to compare with?";

    public ComparisonSnapshot(
      ActionManager actionManager,
      RemoteInstancesManager remoteInstancesManager,
      ISnapshotManager snapshotManager,
      JetPopupMenus jetPopupMenus,
      IThreading threading,
      UITaskExecutor taskExecutor)
    {
      myActionManager = actionManager;
      mySnapshotManager = snapshotManager;
      myJetPopupMenus = jetPopupMenus;
      myRemoteInstancesManager = remoteInstancesManager;
      myThreading = threading;
      myExecutor = taskExecutor;
    }

    public void Compare(PerformanceSnapshot snapshot)
    {
      var itemList = new List<SimpleMenuItem>();
      myTabMgr = snapshot.ComponentContainer.GetComponent<PerformanceTabManager>();
      CollectLocalViews(itemList);
      // Stays true when no remote view was added, which makes the chooser append the
      // open-another-snapshot item.
      bool needSeparator;
      CollectRemoteViews(itemList, snapshot.IsSamplingMode, out needSeparator);
      ShowDiffTargetChooser(itemList, needSeparator);
    }

    private void CollectLocalViews(List<SimpleMenuItem> items)
    {
      var activeView = myTabMgr.ActiveView;
      // The active view is excluded, so a snapshot with a single tab yields no local item.
      var viewsOfOpenTabs = myTabMgr.Views.Where(v => v != activeView);
      var perspectives = viewsOfOpenTabs.Where(IsProperViewForComparison).ToArray();
      items.AddRange(perspectives.Select(v => new SimpleMenuItem(v.Tab.Tab.Text.Value, v.Tab.Tab.Icon.Value, delegate
          {
            // The comparison is queued through ExecuteOrQueue rather than run inside the menu
            // click; activeView is captured when the menu is built.
            myThreading.ExecuteOrQueue(
              "SelectedDiffView",
              () => CompareWithLocalView(activeView, v));
          })));
    }

    /// <summary>
    /// Rejects views without a root node and views whose root is already a multi-functional or diff
    /// root.
    /// </summary>
    private static bool IsProperViewForComparison(PerformanceTabManager.View view)
    {
      return view != null &&
             view.Root.RootNode != null &&
             !(view.Root is MultiFunctionalTabRoot) &&
             !(view.Root is DiffTabRoot);
    }

    private void CollectRemoteViews(ICollection<SimpleMenuItem> items, bool isSampling, out bool needSeparator)
    {
      // Starts true and is cleared just before the first remote view is added, so a separator goes
      // between local and remote items only when a remote view exists. Mismatched remote snapshots
      // add their disabled notice without clearing it.
      needSeparator = true;
      var activeView = myTabMgr.ActiveView;

      foreach (RemoteInstancesManager.RemoteInstance remoteSnapshot in myRemoteInstancesManager.Instances)
      {
        // header is per instance: the disabled title line goes before that instance's first view,
        // and an instance with no views adds no title.
        bool header = true;
        var name = mySnapshotManager.GetRemoteSnapshotName(remoteSnapshot);
        var type = remoteSnapshot["SnapshotType"];
        // Sampling and non-sampling snapshots are not mixed. For example, with isSampling true and
        // a type other than "Sampling", only a disabled notice is added for that instance.
        var sampling = type == "Sampling";
        if (isSampling != sampling)
        {
          var tooltip = "Remote snapshot " + name + " has inproper type ";
          tooltip += isSampling ? "(not a sampling)" : "(sampling)";
          items.Add(
            new SimpleMenuItem(tooltip, null, delegate() {}) { Style = MenuItemStyle.DISABLED }
            );
          continue;
        }
        var remoteViews = myTabMgr.GetRemoteViews(remoteSnapshot);
        foreach (var remoteView in remoteViews)
        {
          if (needSeparator)
          {
            items.Add(SimpleMenuItem.CreateSeparator());
            needSeparator = false;
          }

          if (header)
          {
            items.Add(new SimpleMenuItem("Remote snapshot " + name, null, delegate() {}) { Style = MenuItemStyle.DISABLED });
            header = false;
          }

          // The current guard is captured while the menu is built and used later when the item is
          // clicked.
          var guard = ReentrancyGuard.Current;
          var item = new SimpleMenuItem(remoteView.Title, null, delegate
          {
            guard.ExecuteOrQueue("CompareWithRemoteView", () => CompareWithRemoteView(activeView, remoteView));
          });
          // Diff views are listed but disabled, so they cannot be chosen as a comparison target.
          if (remoteView.IsDiffView)
          {
            item.Style = MenuItemStyle.DISABLED;
            item.Tooltip = "This view does not support compare operation";
          }
          items.Add(item);
        }
      }
    }

    private void CompareWithLocalView(PerformanceTabManager.View activeView, PerformanceTabManager.View view)
    {
      // The active view's root goes first; a null result carries the reason in errorMessage.
      var diffTabRoot = DiffTabFactory.Create(activeView.Root, view.Root, out string errorMessage);
      if (diffTabRoot == null)
      {
        ShowDiffFailedError(errorMessage);
        return;
      }
      myTabMgr.CreateSourcelessTab(diffTabRoot);
    }

    private void CompareWithRemoteView(PerformanceTabManager.View activeView,
                                       PerformanceTabManager.RemoteView remoteView)
    {
      string error = null;
      PerformanceSnapshot snapshot = null;
      // Loads the other snapshot on a cancelable progress task; a false result ends the comparison
      // without a message.
      bool succeeded = myExecutor.SingleThreaded.ExecuteTask("Loading second snapshot", TaskCancelable.YES,
                                                             progress =>
                                                             snapshot = (PerformanceSnapshot) mySnapshotManager.OpenAside(remoteView.SnapshotIndexFile, progress, false, out error));
      if (!succeeded)
        return;
      if (error != null)
      {
        MessageBox.ShowError(error);
        return;
      }

      // The remote view's root is recreated against the freshly loaded snapshot.
      ITabRoot tabRoot = remoteView.CreateRoot(snapshot);
      if (tabRoot == null)
      {
        ShowDiffFailedError("Can not recreate a remote view. Possibly you have specified the diff result tab");
        return;
      }

      var diffTabRoot = DiffTabFactory.Create(activeView.Root, tabRoot, out string errorMessage);
      
      if (diffTabRoot == null)
      {
        ShowDiffFailedError(errorMessage);
        return;
      }
      MultiViewTab diffTab = myTabMgr.CreateSourcelessTab(diffTabRoot);
      // The aside snapshot is closed once the diff tab's Opened property turns false; the
      // subscription uses the eternal lifetime.
      diffTab.Tab.Opened.Change.Advise(EternalLifetime.Instance, args =>
        {
          if (args.HasNew && !args.New)
            mySnapshotManager.CloseAside(snapshot);
        });
    }

    private static void ShowDiffFailedError(string message)
    {
      MessageBox.ShowError(message ?? "Unknown error", "Could Not Perform Diff");
    }

    private void ShowDiffTargetChooser(List<SimpleMenuItem> items, bool needSeparator)
    {
      // With nothing to choose, Yes runs the OpenSnapshot action; No, Cancel or a null result do
      // nothing.
      if (items.Count == 0)
      {
        var result = MessageBox.ShowYesNoCancel(cOtherSnapshotQuestion);
        if (result.HasValue && result.Value)
          OpenComparisonSnapshot();
        return;
      }
      // The bold open-another-snapshot item, below a separator, is added only when no remote view
      // was listed.
      if (needSeparator)
      {
        items.Add(SimpleMenuItem.CreateSeparator());
        items.Add(new SimpleMenuItem("Open another snapshot and repeat comparison",
          AuxThemedIcons.OpenSnapshot.Id,
          () => ReentrancyGuard.Current.ExecuteOrQueue("OpenSnapshot", OpenComparisonSnapshot)) {Style = MenuItemStyle.IMPORTANT_BOLD});
      }
      var popupMenu = myJetPopupMenus.Create();
      popupMenu.KeyboardAcceleration.Value = KeyboardAccelerationFlags.ALLOW_BY_MNEMONICS;
      popupMenu.Caption.Value = new RichTextTipPainter("Choose Tab to Compare:");
      popupMenu.SetItems(items.ToArray());
      // The menu is shown once the system is idle rather than immediately.
      popupMenu.Show(JetPopupMenu.ShowWhen.SystemIdle, null);
    }

    private void OpenComparisonSnapshot()
    {
      // Runs the action by its id through the action manager.
      myActionManager.ExecuteAction("OpenSnapshot");
    }
  }
}
