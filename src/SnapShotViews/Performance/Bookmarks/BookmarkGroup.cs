/*
 * Keeps a set of bookmarked calls for each snapshot, with commands that toggle a bookmark and move
 * the focus between bookmarks. The toggle command and both go-to commands find the same
 * BookmarkManager in the snapshot's component container through ToggleBookmarkAction.Bookmarks, so
 * a bookmark set by one command is seen by the others. Going to a bookmark walks the active view
 * from its focused node, using a walker whose test is BookmarkManager.IsBookmarked.
 */
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Bookmarks
{
  [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "Bookmarks")]
  public class BookmarkGroup : IAction
  {
    /// <summary>
    /// The body is empty because the parameters list the submenu's three actions.
    /// </summary>
    public BookmarkGroup(ToggleBookmarkAction toggle, NextBookmarkAction next, PrevBookmarkAction previous)
    {
    }
  }

  /// <summary>The calls of a snapshot the user bookmarked.</summary>
  [SnapshotComponent]
  public class BookmarkManager
  {
    /// <summary>
    /// Keyed by the measure node rather than by a view item, so rebuilding a view does not lose a
    /// bookmark.
    /// </summary>
    private readonly HashSet<IMeasureNode> myBookmarks = new HashSet<IMeasureNode>();

    public bool IsBookmarked(IMeasureNode node) { return myBookmarks.Contains(node); }

    public void Toggle(IMeasureNode node)
    {
      // Remove returns false when the node was not bookmarked, so one call both clears an existing
      // bookmark and signals when to add a new one.
      if (!myBookmarks.Remove(node)) myBookmarks.Add(node);
    }
  }

  [Action("Toggle Bookmark")]
  public class ToggleBookmarkAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Enabled only when the snapshot has a BookmarkManager and the context gives a call stack
      // node; Execute reads both again without checking them.
      return Bookmarks(context) != null && context.GetData(Model.DataConstants.CallStackNodeProvider) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      Bookmarks(context).Toggle(context.GetData(Model.DataConstants.CallStackNodeProvider).Data);
    }

    /// <summary>
    /// Gives null when the context has no snapshot or the snapshot has no BookmarkManager.
    /// </summary>
    internal static BookmarkManager Bookmarks(IDataContext context)
    {
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      return snapshot == null ? null : snapshot.ComponentContainer.TryGetComponent<BookmarkManager>();
    }
  }

  /// <summary>Goes to the bookmarked call after (or before) the focused node, in the order the view lists its calls.</summary>
  public abstract class GoToBookmarkAction : IExecutableAction
  {
    /// <summary>
    /// True walks forward from the focused node, false walks backward.
    /// </summary>
    private readonly bool myNext;

    protected GoToBookmarkAction(bool next) { myNext = next; }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return Target(context) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      context.GetData(PerformanceDataConstants.SnapshotView).FocusedNode = Target(context);
    }

    /// <summary>
    /// Update and Execute both compute the target, so a command is disabled exactly when no
    /// bookmarked node is found in its direction.
    /// </summary>
    private AbstractTreeNode Target(IDataContext context)
    {
      var bookmarks = ToggleBookmarkAction.Bookmarks(context);
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      // With no manager, no view or no focused node there is nowhere to walk from.
      if (bookmarks == null || view == null || view.FocusedNode == null) return null;
      // The walker is built over the view, with IsBookmarked as the test that picks the nodes it
      // stops on.
      ITreeNodeWalker walker = TreeNodeWalkers.MyCode(view, bookmarks.IsBookmarked);
      return myNext ? walker.GetNextNode(view.FocusedNode) : walker.GetPreviousNode(view.FocusedNode);
    }
  }

  [Action("Next Bookmark")]
  public class NextBookmarkAction : GoToBookmarkAction
  {
    public NextBookmarkAction() : base(true) { }
  }

  [Action("Previous Bookmark")]
  public class PrevBookmarkAction : GoToBookmarkAction
  {
    public PrevBookmarkAction() : base(false) { }
  }
}
