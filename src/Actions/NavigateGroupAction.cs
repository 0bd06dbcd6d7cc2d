/*
 * Action handlers that move focus through a snapshot's call tree. Each handler takes an
 * ITreeNodeWalker from the data context. In Update it requires CheckComponents to pass and the
 * walker to have a focused node. Execute then asks the walker for the previous or next node and
 * moves focus only if one exists. The group handler does nothing when executed and is enabled for
 * any snapshot view that is not a PlainView. Two handlers serve two action ids each and pick their
 * walker by the id passed to their constructor.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Application.Components;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView;
using JetBrains.dotTrace.TreeModelApi;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler("Navigate")]
  public class NavigateGroupAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      return view != null && !(view is PlainView);
    }

    /// <summary>
    /// Intentionally empty: this handler takes part only through Update.
    /// </summary>
    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
    }

    /// <summary>
    /// Returns true only when the context holds a snapshot whose component container yields a
    /// SystemModulesSnapshotComponent; a missing snapshot or a missing component both give false.
    /// Every navigation handler below calls this first in its Update.
    /// </summary>
    public static bool CheckComponents(IDataContext context)
    {
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      if (snapshot == null) return false;
      var components = snapshot.ComponentContainer.TryGetComponent<SystemModulesSnapshotComponent>();
      if (components == null) return false;
      return true;
    }
  }

  [ActionHandler("GoToPrevImportantNode", "GoToPreviousUnfilteredNode")]
  public class NavigatePrevNodeAction : IActionHandler
  {
    internal const string COLLAPSE_DELEGATION_PATH = "GoToPrevImportantNode";
    internal const string GOTO_PREVIOUS_UNFILTERED_NODE = "GoToPreviousUnfilteredNode";
    /// <summary>
    /// Action id this instance was constructed with; GetWalker switches on it.
    /// </summary>
    private readonly string _param;

    public NavigatePrevNodeAction(string param)
    {
      _param = param;
    }

    /// <summary>
    /// GoToPrevImportantNode maps to InterestedNodeWalker and GoToPreviousUnfilteredNode maps to
    /// UnfilteredNodeWalker. Any other id gives null, which makes Update return false.
    /// </summary>
    private ITreeNodeWalker GetWalker(IDataContext context)
    {
      switch (_param)
      {
        case COLLAPSE_DELEGATION_PATH:
          return context.GetData(DataConstants.InterestedNodeWalker);

        case GOTO_PREVIOUS_UNFILTERED_NODE:
          return context.GetData(DataConstants.UnfilteredNodeWalker);
      }

      return null;
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var walker = GetWalker(context);
      // Unlike the next-node handler, this also requires a previous node to exist, so the action
      // is disabled at the first node. The && chain checks walker and FocusedNode for null before
      // it dereferences them.
      return NavigateGroupAction.CheckComponents(context) && walker != null &&
             walker.FocusedNode != null && walker.GetPreviousNode(walker.FocusedNode) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var walker = GetWalker(context);

      // The walker is fetched from the context again, and Execute relies on Update having seen a
      // non-null walker with a focused node.
      var prevNode = walker.GetPreviousNode(walker.FocusedNode);
      // Focus is left unchanged when the walker has no previous node.
      if (prevNode != null)
      {
        walker.FocusedNode = prevNode;
      }
    }
  }

  [ActionHandler("GoToNextImportantNode", "GoToNextUnfilteredNode")]
  public class NavigateNextNodeAction : IActionHandler
  {
    private const string EXPAND_DELEGATION_PATH = "GoToNextImportantNode";
    private const string GO_TO_NEXT_UNFILTERED_NODE = "GoToNextUnfilteredNode";
    /// <summary>
    /// Action id this instance was constructed with; GetWalker switches on it.
    /// </summary>
    private readonly string myParam;

    public NavigateNextNodeAction(string param)
    {
      myParam = param;
    }

    /// <summary>
    /// GoToNextImportantNode maps to InterestedNodeWalker and GoToNextUnfilteredNode maps to
    /// UnfilteredNodeWalker. Any other id gives null and disables the action.
    /// </summary>
    private ITreeNodeWalker GetWalker(IDataContext context)
    {
      switch (myParam)
      {
        case EXPAND_DELEGATION_PATH:
          return context.GetData(DataConstants.InterestedNodeWalker);
        case GO_TO_NEXT_UNFILTERED_NODE:
          return context.GetData(DataConstants.UnfilteredNodeWalker);
      }

      return null;
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var walker = GetWalker(context);
      // Only a focused node is required, not an existing next node. At the last node the action
      // stays enabled, and Execute leaves focus where it is.
      return NavigateGroupAction.CheckComponents(context) && walker != null && walker.FocusedNode != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var walker = GetWalker(context);
      var nextNode = walker.GetNextNode(walker.FocusedNode);
      if (nextNode != null)
      {
        walker.FocusedNode = nextNode;
      }
    }
  }

  /// <summary>
  /// Moves focus forward with the SiblingWalker's GetNextNode.
  /// </summary>
  [ActionHandler]
  public class Navigate2NextSiblingActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var walker = context.GetData(DataConstants.SiblingWalker);
      return NavigateGroupAction.CheckComponents(context) && walker != null && walker.FocusedNode != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var walker = context.GetData(DataConstants.SiblingWalker);
      // When GetNextNode returns null, focus stays on the current node.
      var nextNode = walker.GetNextNode(walker.FocusedNode);
      if (nextNode != null)
      {
        walker.FocusedNode = nextNode;
      }
    }
  }

  /// <summary>
  /// Moves focus backward with the SiblingWalker's GetPreviousNode.
  /// </summary>
  [ActionHandler]
  public class Navigate2PrevSiblingActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var walker = context.GetData(DataConstants.SiblingWalker);
      // Enablement does not check that a previous node exists; at the first node Execute changes
      // nothing.
      return NavigateGroupAction.CheckComponents(context) && walker != null && walker.FocusedNode != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var walker = context.GetData(DataConstants.SiblingWalker);
      var prevNode = walker.GetPreviousNode(walker.FocusedNode);
      if (prevNode != null)
      {
        walker.FocusedNode = prevNode;
      }
    }
  }

  /// <summary>
  /// Moves focus to the node that the SubtreeRootWalker's GetNextNode returns for the focused node.
  /// </summary>
  [ActionHandler]
  public class Navigate2SubtreeRootActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var walker = context.GetData(DataConstants.SubtreeRootWalker);
      return NavigateGroupAction.CheckComponents(context) && walker != null && walker.FocusedNode != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var walker = context.GetData(DataConstants.SubtreeRootWalker);
      var nextNode = walker.GetNextNode(walker.FocusedNode);
      if (nextNode != null)
      {
        walker.FocusedNode = nextNode;
      }
    }
  }
}
