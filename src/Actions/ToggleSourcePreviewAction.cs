/*
 * Menu action handlers that show, hide and reorient the source preview panel whose state lives in
 * IUIManager.SourcePreviewOrientation. Every change goes through ChangeOrientationAndTrack, which
 * ignores changes to the current value and remembers the orientation in effect before a hide. It
 * then sets the new value and reports it to activity tracking. The toggle handler hides the panel
 * when it is visible and restores the remembered orientation when it is hidden. The Hide,
 * Horizontal and Vertical handlers each set one fixed orientation and show as checked while it is
 * current.
 */
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.SnapShotViews.Model.IUiManager;
using CheckedActionPresentation = JetBrains.Application.UI.Actions.CheckedActionPresentation;

namespace JetBrains.dotTrace.Actions
{
  public static class SourcePreviewOrientationHelper
  {
    /// <summary>
    /// Orientation in effect just before the most recent hide. It is static, so it is shared by
    /// every UI manager, and before any hide it holds default(PanelOrientation).
    /// </summary>
    private static PanelOrientation ourLastOrientation;

    public static void ChangeOrientationAndTrack(this IUIManager uiManager, PanelOrientation orientation)
    {
      // The early return means re-setting the current value neither overwrites the remembered
      // orientation nor records a tracking event.
      if (uiManager.SourcePreviewOrientation.Value == orientation) return;

      // For example, going from Right to Hidden stores Right, so a later restore returns to Right.
      // Hidden itself is never stored, because Hidden to Hidden returns early above.
      if (orientation == PanelOrientation.Hidden) ourLastOrientation = uiManager.SourcePreviewOrientation.Value;

      uiManager.SourcePreviewOrientation.SetValue(orientation);
      // Reports the action name with the new orientation as text, using a container built from the
      // shell instance.
      ActivityTrackingManagerHelper.TrackRunAction(new ComponentContainerForFactoring(Shell.Instance), "ChangeSourcePreviewOrientation", orientation.ToString());
    }

    /// <summary>
    /// Reapplies the orientation saved at the last hide through the same tracked path.
    /// </summary>
    public static void RestoreLastOrientationAndTrack(this IUIManager uiManager)
    {
      uiManager.ChangeOrientationAndTrack(ourLastOrientation);
    }
  }

  [ActionHandler("SourceViewerMenu.Toggle", "SourceViewerMenu.ToggleGroup")]
  public class ToggleSourcePreviewAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // The cast throws InvalidCastException if the presentation is any other type.
      var checkedPresentation = (CheckedActionPresentation) presentation;
      var tabManager = context.GetComponent<ITabManager>();
      var activeTab = tabManager.ActiveTab.Value;
      // With no active tab the action is disabled and its checked state is left untouched.
      if (activeTab == null) return false;

      var tabEnabled = activeTab.ShowSourceView;
      var uiManager = context.GetComponent<IUIManager>();
      // Checked reflects the global panel state, while enablement comes from the active tab's
      // ShowSourceView.
      checkedPresentation.Checked = uiManager.SourcePreviewOrientation.Value != PanelOrientation.Hidden;
      checkedPresentation.Visible = true;

      return tabEnabled.Value;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var uiManager = context.GetComponent<IUIManager>();
      // Hidden leads to a restore of the last orientation; any visible state is hidden instead,
      // which stores that state for the next toggle.
      if (uiManager.SourcePreviewOrientation.Value == PanelOrientation.Hidden)
      {
        uiManager.RestoreLastOrientationAndTrack();
        return;
      }

      uiManager.ChangeOrientationAndTrack(PanelOrientation.Hidden);
    }
  }

  [ActionHandler("SourceViewerMenu.Hide")]
  public class SourceViewerMenuToggleOrientationActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var checkedPresentation = (CheckedActionPresentation) presentation;
      var manager = context.GetComponent<IUIManager>();
      checkedPresentation.Checked = manager.SourcePreviewOrientation.Value == PanelOrientation.Hidden;
      // Always enabled; executing while already hidden does nothing because
      // ChangeOrientationAndTrack returns early.
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var manager = context.GetComponent<IUIManager>();
      manager.ChangeOrientationAndTrack(PanelOrientation.Hidden);
    }
  }

  [ActionHandler("SourceViewerMenu.Horizontal")]
  public class HorizontalSourcePreviewAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var checkedPresentation = (CheckedActionPresentation) presentation;
      var uiManager = context.GetComponent<IUIManager>();
      // The horizontal layout corresponds to PanelOrientation.Right.
      checkedPresentation.Checked = uiManager.SourcePreviewOrientation.Value == PanelOrientation.Right;
      presentation.Visible = true;
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var manager = context.GetComponent<IUIManager>();
      manager.ChangeOrientationAndTrack(PanelOrientation.Right);
    }
  }

  [ActionHandler("SourceViewerMenu.Vertical")]
  public class VerticalSourcePreviewAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var checkedPresentation = (CheckedActionPresentation) presentation;
      var uiManager = context.GetComponent<IUIManager>();
      // The vertical layout corresponds to PanelOrientation.Bottom.
      checkedPresentation.Checked = uiManager.SourcePreviewOrientation.Value == PanelOrientation.Bottom;
      presentation.Visible = true;
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var manager = context.GetComponent<IUIManager>();
      manager.ChangeOrientationAndTrack(PanelOrientation.Bottom);
    }
  }
}
