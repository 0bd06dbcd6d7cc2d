/*
 * Adds test-only actions, a handler and menu and toolbar groups to the viewer, so the shortcut
 * tests can see what runs. Probe.Focus puts a text box into the main window, focuses it, and
 * registers a data rule that answers Subject with the text of a focused TextBox. Each action's
 * Update reads Subject to decide whether it is enabled, visible or checked, and Execute appends an
 * entry to the shared Log. Focus has to run before any action can see a subject. The groups name
 * their items through constructor parameters.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Starter.Actions;
using JetBrains.dotTrace.Viewer.Actions;

namespace Tests.Viewer
{
  /// <summary>Actions and groups the tests add to the viewer's main menu and toolbar. Each reads the text of the focused
  /// text box (the data rule <see cref="Focus"/> registers) and logs what it runs with.</summary>
  internal static class Probe
  {
    public static readonly DataConstant<string> Subject = new DataConstant<string>("ProbeSubject");
    /// <summary>
    /// The log is shared by all probes and across tests. It is cleared only by Focus and by the
    /// tests themselves.
    /// </summary>
    public static readonly List<string> Log = new List<string>();

    /// <summary>Puts a text box with the text into the main window, focuses it and answers Subject from the focused text box.</summary>
    public static TextBox Focus(ViewerUnderTest viewer, string text)
    {
      Log.Clear();
      var box = new TextBox {Text = text, Dock = DockStyle.Fill};
      viewer.MainWindow.SetContent(box);
      // The rule answers the control's text only when the context's control is a TextBox, and null
      // otherwise. Actions built on any other control therefore see no subject.
      viewer.Get<DataContexts>().RegisterDataRule(EternalLifetime.Instance, "probe", Subject, dc => dc.Control is TextBox ? dc.Control.Text : null);
      // The window is activated before the box takes focus, so the box becomes the active control
      // that data contexts are built on.
      viewer.MainWindow.Activate();
      box.Focus();
      return box;
    }

    public static string Of(IDataContext context) { return context.GetData(Subject); }
  }

  [Action("Run &Probe", Id = 90001, IdeaShortcuts = new[] {"Control+Shift+F9"})]
  public class ProbeAction : IExecutableAction
  {
    // Enabled only for non-empty text. An empty box makes Ctrl+Shift+F9 fall through to the
    // control.
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return !string.IsNullOrEmpty(Probe.Of(context)); }
    public void Execute(IDataContext context, DelegateExecute nextExecute) { Probe.Log.Add("probe " + Probe.Of(context)); }
  }

  /// <summary>
  /// A two-chord shortcut: Ctrl+K, then Ctrl+J.
  /// </summary>
  [Action("Double probe", Id = 90002, IdeaShortcuts = new[] {"Control+K, Control+J"})]
  public class DoubleProbeAction : IExecutableAction
  {
    // Always enabled, so whether it can run is decided by DoubleProbeHandler in front of it.
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return true; }
    public void Execute(IDataContext context, DelegateExecute nextExecute) { Probe.Log.Add("double " + Probe.Of(context)); }
  }

  /// <summary>Handles "DoubleProbe" ahead of its action: vetoes it on "veto", else logs and hands on.</summary>
  [JetBrains.ActionManagement.ActionHandler("DoubleProbe")]
  public class DoubleProbeHandler : JetBrains.ActionManagement.IActionHandler
  {
    public bool Update(IDataContext context, JetBrains.ActionManagement.ActionPresentation presentation, JetBrains.ActionManagement.DelegateUpdate nextUpdate)
    {
      // The && short-circuits: "veto" disables the action without asking nextUpdate, and any other
      // text leaves the decision to the action's own Update.
      return Probe.Of(context) != "veto" && nextUpdate();
    }
    /// <summary>
    /// "handled" is logged before nextExecute runs the action, so the log reads "handled" and then
    /// "double &lt;text&gt;".
    /// </summary>
    public void Execute(IDataContext context, JetBrains.ActionManagement.DelegateExecute nextExecute) { Probe.Log.Add("handled"); nextExecute(); }
  }

  /// <summary>Enabled on a text box with text at the point clicked.</summary>
  [Action("Click probe", Id = 90003, IdeaShortcuts = new[] {"MiddleClick"})]
  public class ClickProbeAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return !string.IsNullOrEmpty(Probe.Of(context)); }
    public void Execute(IDataContext context, DelegateExecute nextExecute) { Probe.Log.Add("click"); }
  }

  [Action("Checked probe", Id = 90004)]
  public class CheckProbeAction : ICheckableAction
  {
    public bool Update(IDataContext context, CheckedActionPresentation presentation)
    {
      // Checked only when the text is exactly "checked". The action itself is always enabled.
      presentation.Checked = Probe.Of(context) == "checked";
      return true;
    }
    public void Execute(IDataContext context) { Probe.Log.Add("check"); }
  }

  [Action("Hidden probe", Id = 90005)]
  public class HiddenProbeAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Hidden only for the text "hide". The caption is built from the text, so "tree" gives
      // "Probe tree", and no subject gives "Probe " with a trailing space.
      presentation.Visible = Probe.Of(context) != "hide";
      presentation.Text = "Probe " + Probe.Of(context);
      return true;
    }
    public void Execute(IDataContext context, DelegateExecute nextExecute) { }
  }

  /// <summary>The action the shortcut manager runs on Escape; enabled when the focused text is "escape".</summary>
  [Action("Escape probe", Id = 90006)]
  public class EscapeAction : IExecutableAction
  {
    /// <summary>
    /// This action has no shortcut of its own and is enabled only for the text "escape".
    /// </summary>
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return Probe.Of(context) == "escape"; }
    public void Execute(IDataContext context, DelegateExecute nextExecute) { Probe.Log.Add("escape"); }
  }

  [Action("Bound escape probe", Id = 90007, IdeaShortcuts = new[] {"Escape"})]
  public class BoundEscapeProbeAction : IExecutableAction
  {
    // Bound to Escape but enabled only for "bound". On other text, the Escape key is left to the
    // escape action or to the control.
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return Probe.Of(context) == "bound"; }
    public void Execute(IDataContext context, DelegateExecute nextExecute) { Probe.Log.Add("bound"); }
  }

  [Action("Failing probe", Id = 90008)]
  public class FailingProbeAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return true; }
    /// <summary>
    /// Execute always throws, with no condition.
    /// </summary>
    public void Execute(IDataContext context, DelegateExecute nextExecute) { throw new System.IO.DirectoryNotFoundException("No such folder"); }
  }

  [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "&Probe")]
  public class ProbeMenuGroup : IAction, IInsertLast<DotTraceMainMenuGroup>
  {
    /// <summary>
    /// The constructor's parameters name the submenu's items, including the escape shortcut
    /// handler. The body is empty.
    /// </summary>
    public ProbeMenuGroup(ProbeAction probe, Separator s1, ProbeChecksGroup checks, HiddenProbeAction hidden, EscapeShortcutActionHandler escape) { }
  }

  /// <summary>
  /// Embedded and separated, so its items appear inline in the parent menu between separators
  /// rather than as a submenu.
  /// </summary>
  [ActionGroup(ActionGroupInsertStyles.Embedded | ActionGroupInsertStyles.Separated)]
  public class ProbeChecksGroup : IAction
  {
    public ProbeChecksGroup(CheckProbeAction check, DoubleProbeAction twice) { }
  }

  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class ProbeToolbarGroup : IAction, IInsertFirst<DotTraceMainToolbarGroup>
  {
    /// <summary>
    /// Puts the probe and the checked probe first on the main toolbar.
    /// </summary>
    public ProbeToolbarGroup(ProbeAction probe, CheckProbeAction check) { }
  }
}
