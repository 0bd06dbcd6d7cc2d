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
  /// A view is published as its title, its kind (a comparison's, a merged or a public-functions root, or one in the tree)
  /// and the paths from the snapshot's root (the child's place at each step) of what its root is made from: the root
  /// itself, or the call a merged or public-functions root was opened on and the node a merged root's calls were found
  /// under. Another viewer that opens the snapshot builds the root again from them; a root made from nodes outside the
  /// snapshot's tree has no path.</summary>
  [SnapshotComponent]
  public class ComparisonRemoteProperties
  {
    private const string ViewsProperty = "ComparisonViews";

    public ComparisonRemoteProperties(Lifetime lifetime, PerformanceSnapshot snapshot, PerformanceTabTracker tabTracker, RemotePropertyRegistrator registrator)
    {
      registrator.Register(lifetime, ViewsProperty, () => string.Join(";", tabTracker.PerformanceTabs.Select(tab => Publish(snapshot, tab.TabRoot))));
    }

    private static string Publish(PerformanceSnapshot snapshot, ITabRoot root)
    {
      var callTreeNodeRoot = root as CallTreeNodeTabRoot;
      var call = callTreeNodeRoot?.Call;
      var kind = root is DiffTabRoot ? "diff" : call == null ? "" : root is MultiFunctionalTabRoot ? "public" : "merged";
      return string.Join(",", Uri.EscapeDataString(root.ShortName), kind, PathOf(snapshot, call ?? root.RootNode), PathOf(snapshot, callTreeNodeRoot?.Host));
    }

    /// <summary>The views the viewer publishes.</summary>
    public IEnumerable<RemoteView> GetRemoteViews(RemoteInstancesManager.RemoteInstance instance)
    {
      var views = instance.GetValue(ViewsProperty);
      var file = FileSystemPath.TryParse(instance.GetValue("SnapshotFullPath"));
      if (string.IsNullOrEmpty(views) || file.IsNullOrEmpty()) return Enumerable.Empty<RemoteView>();
      return views.Split(';').Select(view => view.Split(',')).Where(fields => fields.Length == 4)
        .Select(fields => new RemoteView(Uri.UnescapeDataString(fields[0]), fields[1], fields[2], fields[3], file)).ToList();
    }

    /// <summary>"/" for the snapshot's root, "/0/2" for the third call of its first thread; empty for none or a node outside its tree.</summary>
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
      private readonly string myKind;
      private readonly string myPath;
      private readonly string myHostPath;

      public RemoteView(string title, string kind, string path, string hostPath, FileSystemPath snapshotIndexFile)
      {
        Title = title;
        myKind = kind;
        myPath = path;
        myHostPath = hostPath;
        SnapshotIndexFile = snapshotIndexFile;
      }

      public string Title { get; private set; }
      public bool IsDiffView { get { return myKind == "diff"; } }
      public FileSystemPath SnapshotIndexFile { get; private set; }

      /// <summary>The view's root in the snapshot (the other viewer's, opened here), built as that viewer built it; null where
      /// what it is made from has no path there.</summary>
      public ITabRoot CreateRoot(PerformanceSnapshot snapshot)
      {
        var node = Find(snapshot, myPath);
        var host = Find(snapshot, myHostPath);
        if (IsDiffView || node == null || myKind == "merged" && host == null) return null;
        var name = snapshot.PresentableName + ": " + Title;
        var builder = new TabRootBuilder(snapshot);
        if (myKind == "public") return new MultiFunctionalTabRoot(name, (MultirootNode) builder.CreateMultirootTabRoot(node, host).RootNode);
        return new CallTreeNodeTabRoot(name, myKind == "merged" ? builder.CreateCallTreeNodeTabRoot(node, host, null, true).RootNode : node);
      }

      /// <summary>The node at the path; null where the path is empty or names no node.</summary>
      private static ICallTreeNode<IMeasureNode> Find(PerformanceSnapshot snapshot, string path)
      {
        var node = path == "" ? null : snapshot.Root;
        foreach (var step in path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries))
          node = node?.Children.ElementAtOrDefault(int.Parse(step));
        return node;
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
