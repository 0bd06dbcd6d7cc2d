/*
 * Builds and shows a menu for comparing the active performance view with another view, then opens
 * the chosen pair as a diff tab. Compare gathers the menu items in order: first the other local
 * tabs that qualify, then views published by other running instances whose snapshot mode matches
 * this one, and, only when no remote view was listed, a separator and an entry that opens another
 * snapshot. Picking an item queues the comparison, which builds a diff root from the two views and
 * opens it as a raw-view tab. A second component, built once per shell, opens the snapshot named
 * by the first plain command-line argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Environment;
using JetBrains.Application.Threading;
using JetBrains.ActionManagement;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Common.Util.Shell.Viewers.InstanceManager;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.dotTrace.ViewingServices.Persistence;
using JetBrains.dotTrace.Viewer.Actions.OpenActions;
using JetBrains.dotTrace.Viewer.Impl;
using JetBrains.Threading;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Components
{
  [SnapshotComponent]
  public class ComparisonSnapshot
  {
    private const string OtherSnapshotQuestion =
      "This is the only open snapshot and you don't have any other tabs. Do you want to open a snapshot to compare with?";

    private readonly Lifetime myLifetime;
    private readonly PerformanceSnapshot mySnapshot;
    private readonly PerformanceTabTracker myTabTracker;
    private readonly ComparisonRemoteProperties myRemoteSnapshotParameters;
    private readonly ActionManager myActionManager;
    private readonly ISnapshotManager mySnapshotManager;
    private readonly JetPopupMenus myJetPopupMenus;
    private readonly RemoteInstancesManager myRemoteInstancesManager;
    private readonly IThreading myThreading;
    private readonly ITabRootBuilder myTabRootBuilder;

    public ComparisonSnapshot(Lifetime lifetime,
      PerformanceSnapshot snapshot,
      PerformanceTabTracker tabTracker,
      ComparisonRemoteProperties remoteSnapshotParameters,
      ActionManager actionManager,
      RemoteInstancesManager remoteInstancesManager,
      ISnapshotManager snapshotManager,
      JetPopupMenus jetPopupMenus,
      IThreading threading,
      ITabRootBuilder tabRootBuilder)
    {
      myLifetime = lifetime;
      mySnapshot = snapshot;
      myTabTracker = tabTracker;
      myRemoteSnapshotParameters = remoteSnapshotParameters;
      myActionManager = actionManager;
      mySnapshotManager = snapshotManager;
      myJetPopupMenus = jetPopupMenus;
      myRemoteInstancesManager = remoteInstancesManager;
      myThreading = threading;
      myTabRootBuilder = tabRootBuilder;
    }

    /// <summary>
    /// This returns false when no tab is active or the active tab is a multi-functional or diff
    /// view, which is the same test each candidate passes in CollectLocalViews.
    /// </summary>
    public bool CanCompare()
    {
      var activeTabData = myTabTracker.ActiveTabDataSink.Value;
      if (activeTabData == null)
        return false;

      return IsProperViewForComparison(activeTabData.TabRoot);
    }

    public void Compare()
    {
      var items = new List<SimpleMenuItem>();
      CollectLocalViews(items);
      bool needSeparator;
      // needSeparator comes back true when no remote view was added, and ShowDiffTargetChooser
      // then appends the open-another-snapshot entry.
      CollectRemoteViews(items, mySnapshot.IsSamplingMode, out needSeparator);
      ShowDiffTargetChooser(items, needSeparator);
    }

    private void CollectLocalViews(List<SimpleMenuItem> items)
    {
      var data = myTabTracker.ActiveTabDataSink.Value;
      if (data == null)
        return;

      var activeTabRoot = data.TabRoot;
      // The active root is captured here and excluded by reference, so a view is never offered
      // against itself, and each item's closure keeps this root rather than whatever tab is active
      // at click time.
      var tabRoots = myTabTracker.PerformanceTabs.Select(tab => tab.TabRoot).Where(currentTabRoot => currentTabRoot != activeTabRoot);
      var properViews = tabRoots.Where(IsProperViewForComparison);
      // The click handler hands the comparison to myThreading.ExecuteOrQueue instead of calling it
      // directly.
      items.AddRange(properViews.Select(root => new SimpleMenuItem(root.ShortName, null, () =>
        myThreading.ExecuteOrQueue("SelectedDiffView", () => CompareWithLocalView(activeTabRoot, root)))));
    }

    /// <summary>
    /// Multi-functional and diff roots can't be either side of a comparison, and a null root, or one
    /// with no root node, fails too.
    /// </summary>
    private static bool IsProperViewForComparison(ITabRoot tabRoot)
    {
      if (tabRoot == null || tabRoot.RootNode == null)
        return false;
      return !(tabRoot is MultiFunctionalTabRoot || tabRoot is DiffTabRoot);
    }

    private void CollectRemoteViews(ICollection<SimpleMenuItem> items, bool isSampling, out bool needSeparator)
    {
      // This starts true and is cleared by the first remote view added, so one separator precedes
      // the remote section; it also stays true on the early return below.
      needSeparator = true;
      var data = myTabTracker.ActiveTabDataSink.Value;
      if (data == null)
        return;

      var activeView = data.TabRoot;
      foreach (var remoteInstance in myRemoteInstancesManager.OtherInstances)
      {
        var isFirst = true;
        var snapshotName = DotTraceRemoteInstanceHelper.GetRemoteSnapshotName(remoteInstance);
        var snapshotType = DotTraceRemoteInstanceHelper.GetRemoteSnapshotType(remoteInstance);
        // Instances that publish no name or no type get no menu row at all.
        if (snapshotName.IsNullOrEmpty() || snapshotType.IsNullOrEmpty())
          continue;

        // A mode mismatch yields one inert info row instead of the instance's views: with a local
        // sampling snapshot and a remote type of "Tracing" the text ends "(not a sampling)", and
        // with local tracing and remote "Sampling" it ends "(sampling)". These rows add no
        // separator.
        if (isSampling && snapshotType != SnapshotRemoteProperties.SamplingMode || !isSampling && snapshotType != SnapshotRemoteProperties.TracingMode)
        {
          var text = "Remote snapshot " + snapshotName + " has inproper type ";
          text += isSampling ? "(not a sampling)" : "(sampling)";
          items.Add(new SimpleMenuItem(text, null, () => { }) { Style = MenuItemStyle.Info });
        }
        else
        {
          foreach (var remoteView in myRemoteSnapshotParameters.GetRemoteViews(remoteInstance))
          {
            if (needSeparator)
            {
              items.Add(SimpleMenuItem.CreateSeparator());
              needSeparator = false;
            }

            // isFirst is reset for each instance, so an instance with views gets one header row
            // above them and an instance without views gets none.
            if (isFirst)
            {
              items.Add(new SimpleMenuItem("Remote snapshot " + snapshotName, null, () => { }) { Style = MenuItemStyle.Info });
              isFirst = false;
            }

            // The guard that is current while the menu is being built is captured and used later,
            // when the item is clicked.
            var unExpectedDispatchDuringShowing = ReentrancyGuard.Current;
            var simpleMenuItem = new SimpleMenuItem(remoteView.Title, null, () => unExpectedDispatchDuringShowing.ExecuteOrQueue("CompareWithRemoteView", () => CompareWithRemoteView(activeView, remoteView)));
            // Remote diff views stay in the list but are disabled with a tooltip instead of being
            // hidden.
            if (remoteView.IsDiffView)
            {
              simpleMenuItem.Style = MenuItemStyle.Disabled;
              simpleMenuItem.Tooltip = new RichText("This view does not support compare operation");
            }

            items.Add(simpleMenuItem);
          }
        }
      }
    }

    private void CompareWithLocalView(ITabRoot activeRoot, ITabRoot anotherRoot)
    {
      string error;
      // error is only read when no root comes back, and ShowDiffFailedError supplies default text
      // if it is null.
      var diffRoot = myTabRootBuilder.BuildDiffTabRoot(activeRoot, anotherRoot, out error);
      if (diffRoot == null)
      {
        ShowDiffFailedError(error);
        return;
      }

      myTabTracker.CreateTab(diffRoot, ViewType.RawView);
    }

    private void CompareWithRemoteView(ITabRoot activeRoot, ComparisonRemoteProperties.RemoteView remoteView)
    {
      // The remote snapshot is opened aside under a child of this component's lifetime, so it ends
      // no later than myLifetime.
      var remoteViewLifetime = Lifetimes.Define(myLifetime);
      var remoteSnapshot = (PerformanceSnapshot) mySnapshotManager.OpenAside(remoteViewLifetime.Lifetime, remoteView.SnapshotIndexFile);
      if (remoteSnapshot == null)
        return;

      var anotherRoot = remoteView.CreateRoot(remoteSnapshot);
      if (anotherRoot == null)
      {
        remoteViewLifetime.Terminate();
        ShowDiffFailedError("Can not recreate a remote view. Possibly you have specified the diff result tab");
        return;
      }

      string error;
      var diffRoot = myTabRootBuilder.BuildDiffTabRoot(activeRoot, anotherRoot, out error);
      if (diffRoot == null)
      {
        remoteViewLifetime.Terminate();
        ShowDiffFailedError(error);
        return;
      }

      var tabLifetime = myTabTracker.CreateTab(diffRoot, ViewType.RawView);
      // Closing the diff tab terminates the child lifetime, so the snapshot opened aside lives as
      // long as the tab that shows it.
      tabLifetime.AddAction(remoteViewLifetime.Terminate);
    }

    private static void ShowDiffFailedError(string message)
    {
      MessageBox.ShowError(message ?? "Unknown error", "Could Not Perform Diff");
    }

    private void ShowDiffTargetChooser(List<SimpleMenuItem> items, bool needSeparator)
    {
      // An empty list means no local candidates and no remote rows, so a question replaces the
      // menu; only a true answer opens another snapshot.
      if (items.Count == 0)
      {
        var result = MessageBox.ShowYesNoCancel(OtherSnapshotQuestion, "");
        if (result .HasValue && result.Value)
          OpenComparisonSnapshot();

        return;
      }

      if (needSeparator)
      {
        items.Add(SimpleMenuItem.CreateSeparator());
        items.Add(new SimpleMenuItem("Open another snapshot and repeat comparison", DotTraceToolbarThemedIcons.OpenSnapshot.Id, () =>
        {
          ReentrancyGuard.Current.ExecuteOrQueue("OpenSnapshot", OpenComparisonSnapshot);
        }) { Style = MenuItemStyle.Enabled });
      }

      var jetPopupMenu = myJetPopupMenus.Create();
      jetPopupMenu.KeyboardAcceleration.Value = KeyboardAccelerationFlags.Statefull;
      jetPopupMenu.Caption.Value = WindowlessControlAutomation.Create("Choose Tab to Compare:");
      jetPopupMenu.SetItems(items.ToArray());
      myJetPopupMenus.Show(jetPopupMenu);
    }

    private void OpenComparisonSnapshot()
    {
      myActionManager.ExecuteAction<OpenSnapshotAction>();
    }
  }
  [ShellComponent]
  public class DotTraceCommandLineParser
  {
    public DotTraceCommandLineParser(ICommandLine commandLine,
      IThreading threading,
      [NotNull] SnapshotOpener opener,
      [NotNull] ApplicationShutdownRequests shutdownRequests)
    {
      // With no plain arguments nothing is opened, and keyed values alone are ignored.
      if (commandLine.NonKeyedParameters.Count <= 0)
        return;

      // Only the first plain argument is used, and a value that doesn't parse as a path skips the
      // open.
      var snapshotName = FileSystemPath.TryParse(commandLine.NonKeyedParameters[0]);
      var presentableSnapshotName = commandLine.TryGetKeyValue("SnapshotName");
      var reason = commandLine.TryGetKeyValue("Reason");
      var isTemporary = commandLine.IsKeyDefined("temporary", false);

      if (!snapshotName.IsNullOrEmpty())
      {
        // The open is queued, so it runs after construction has finished; if it fails, shutdown is
        // requested with the Template error status.
        threading.Queue("Open", () =>
        {
          if (!opener.Open(snapshotName, presentableSnapshotName, reason, isTemporary))
          {
            shutdownRequests.ShutdownRequested(ApplicationShutdownRequests.ShutdownErrorStatus.Template);
          }
        });
      }
    }
  }
}
