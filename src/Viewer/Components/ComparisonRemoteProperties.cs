using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Common.Util.Shell.Viewers.InstanceManager;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PerformanceTab;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.Util;

namespace JetBrains.dotTrace.ViewingServices.Persistence
{
  /// <summary>Publishes the views of this snapshot's tabs to the other running viewers, and reads theirs, to compare with.
  /// A view is published as its title, whether it is a comparison's, and the path of its root from the snapshot's root
  /// (the child's place at each step), from which another viewer that opens the snapshot builds the root again; a root
  /// outside the snapshot's tree (a merged or multi-functional one) has no path.</summary>
  [SnapshotComponent]
  public class ComparisonRemoteProperties
  {
    private const string ViewsProperty = "ComparisonViews";

    public ComparisonRemoteProperties(Lifetime lifetime, PerformanceSnapshot snapshot, PerformanceTabTracker tabTracker, RemotePropertyRegistrator registrator)
    {
      registrator.Register(lifetime, ViewsProperty, () => string.Join(";", tabTracker.PerformanceTabs.Select(tab => string.Join(",",
        Uri.EscapeDataString(tab.TabRoot.ShortName), tab.TabRoot is DiffTabRoot ? "diff" : "", PathOf(snapshot, tab.TabRoot.RootNode)))));
    }

    /// <summary>The views the viewer publishes.</summary>
    public IEnumerable<RemoteView> GetRemoteViews(RemoteInstancesManager.RemoteInstance instance)
    {
      var views = instance.GetValue(ViewsProperty);
      var file = FileSystemPath.TryParse(instance.GetValue("SnapshotFullPath"));
      if (string.IsNullOrEmpty(views) || file.IsNullOrEmpty()) return Enumerable.Empty<RemoteView>();
      return views.Split(';').Select(view => view.Split(',')).Where(fields => fields.Length == 3)
        .Select(fields => new RemoteView(Uri.UnescapeDataString(fields[0]), fields[1] == "diff", fields[2], file)).ToList();
    }

    /// <summary>"/" for the snapshot's root, "/0/2" for the third call of its first thread; empty for a node outside its tree.</summary>
    private static string PathOf(PerformanceSnapshot snapshot, ICallTreeNode<IMeasureNode> node)
    {
      var path = "";
      for (; node != null && node.Parent != null; node = node.Parent)
        path = "/" + node.Parent.Children.ToList().IndexOf(node) + path;
      return node == snapshot.Root ? (path == "" ? "/" : path) : "";
    }

    /// <summary>A view another viewer publishes.</summary>
    public class RemoteView
    {
      private readonly string myPath;

      public RemoteView(string title, bool isDiffView, string path, FileSystemPath snapshotIndexFile)
      {
        Title = title;
        IsDiffView = isDiffView;
        myPath = path;
        SnapshotIndexFile = snapshotIndexFile;
      }

      public string Title { get; private set; }
      public bool IsDiffView { get; private set; }
      public FileSystemPath SnapshotIndexFile { get; private set; }

      /// <summary>The view's root in the snapshot (the other viewer's, opened here); null where it has no path there.</summary>
      public ITabRoot CreateRoot(PerformanceSnapshot snapshot)
      {
        if (IsDiffView || myPath == "") return null;
        ICallTreeNode<IMeasureNode> node = snapshot.Root;
        foreach (var step in myPath.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries))
        {
          node = node.Children.ElementAtOrDefault(int.Parse(step));
          if (node == null) return null;
        }
        return new CallTreeNodeTabRoot(snapshot.PresentableName + ": " + Title, node);
      }
    }
  }
}

namespace JetBrains.dotTrace.Viewer.Components
{
  /// <summary>What another viewer publishes of its snapshot (<see cref="SnapshotRemoteProperties"/>).</summary>
  public static class DotTraceRemoteInstanceHelper
  {
    public static string GetRemoteSnapshotName(RemoteInstancesManager.RemoteInstance instance) { return instance.GetValue("Snapshot"); }

    public static string GetRemoteSnapshotType(RemoteInstancesManager.RemoteInstance instance) { return instance.GetValue("SnapshotType"); }
  }
}
