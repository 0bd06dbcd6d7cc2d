/*
 * Turns raw Windows keyboard and mouse messages into action executions, using the shortcut scheme
 * selected at construction. DotTraceShortcutsHandler installs itself as an application-wide
 * message filter and passes each message to ProcessMessage, whose return value decides whether the
 * message is swallowed. Key presses drive a small state machine. A first keystroke either runs a
 * single-keystroke action at once or, if it begins a two-keystroke shortcut, is held while the
 * manager waits for the second one. Held messages are discarded when an action runs, or replayed
 * to their windows with SendMessageW when the sequence turns out not to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Impl;
using JetBrains.Interop.WinApi;
using JetBrains.Interop.WinApi.User32Dll;
using JetBrains.Threading;
using JetBrains.UI.ActionSystem.ShortcutManager;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent(ProgramConfigurations.ALL)]
  internal sealed class DotTraceShortcutManager : ShortcutManagerBase<StandaloneSchemeEntry>
  {
    /// <summary>
    /// Name of the action GetSpecialAction looks up when Escape is pressed and no scheme shortcut
    /// claims it.
    /// </summary>
    private const string EscapeActionName = "Escape";
    /// <summary>
    /// Current stage of the keyboard state machine; it starts at ReadingFirstShortcut, the first
    /// enum value.
    /// </summary>
    private State myState;
    /// <summary>
    /// Modifier keys believed to be held. Each message narrows them to what Control.ModifierKeys
    /// reports, and modifier key-ups clear them bit by bit.
    /// </summary>
    private KeyboardModifiers myModifiers;
    /// <summary>
    /// Two-keystroke shortcuts whose first keystroke matched; it is only set while in
    /// ReadingSecondShortcut.
    /// </summary>
    private List<DoubleShortcut> myDoubleShortcuts;
    /// <summary>
    /// Cleared while FlushMessages replays held messages, so ProcessMessage lets anything arriving
    /// during the replay pass without inspecting it.
    /// </summary>
    private bool myProcessMessages = true;
    /// <summary>
    /// Messages swallowed but not consumed by an action, kept in arrival order so they can be
    /// replayed if the sequence fails to match.
    /// </summary>
    private readonly List<Message> myMessages = new List<Message>();
    private static readonly KeyboardShortcut EscapeShortcut = new KeyboardShortcut(Keys.Escape);
    /// <summary>
    /// Window that received the pending first keystroke or modifier press, or IntPtr.Zero when no
    /// sequence is in progress; a key press in another window aborts the sequence.
    /// </summary>
    private IntPtr myInputHandle = IntPtr.Zero;

    public DotTraceShortcutManager(Lifetime lifetime, IActionManager actionManager)
      : base(lifetime, actionManager)
    {
      SelectShortcutScheme(ShortcutScheme.Idea);
    }

    /// <summary>
    /// Resolves a first keystroke by collecting every scheme shortcut that starts with it. When
    /// none match exactly, it falls back to the generic forms of its modifiers. The first
    /// single-keystroke shortcut that yields an action for the active control wins. Double
    /// shortcuts met before that are appended to doubleShortcuts for the caller to wait on. If
    /// nothing resolves, the Escape special action is tried; otherwise null is returned.
    /// </summary>
    private IExecutableAction GetAction(KeyboardShortcut keys, ref List<DoubleShortcut> doubleShortcuts)
    {
      StandaloneSchemeEntry entry = CurrentEnry;

      IList<ActionShortcut> shortcuts = entry.GetShortcutsByFirstKeyboardShortcut(keys);
      List<ActionShortcut> allShortcuts = new List<ActionShortcut>();
      if (CollectionUtil.IsEmpty(shortcuts))
      {
        // Generic modifiers are tried only when the exact modifiers found nothing, and the results
        // for every generic variant are combined in the order GenericModifiers returns them.
        KeyboardModifiers[] arrModifiers = keys.Modifiers.GenericModifiers(); //Take into account generic modifiers

        if (arrModifiers != null)
          foreach (KeyboardModifiers modifiers in arrModifiers)
          {
            KeyboardShortcut genericKeyboardShortcut = new KeyboardShortcut(keys.Key, modifiers);
            //try to get shorcuts for generic modifiers.
            allShortcuts.AddRange(entry.GetShortcutsByFirstKeyboardShortcut(genericKeyboardShortcut));
          }
      }
      else
        allShortcuts.AddRange(shortcuts);

      if (allShortcuts.Count > 0)
      {
        // A lambda cannot capture a ref parameter, so the list is copied to a local; it is the
        // same list object, so additions remain visible to the caller.
        List<DoubleShortcut> foundDoubleShortcuts = doubleShortcuts;
        // Lifetimes.Using ends the lifetime when the delegate returns, so the data context built
        // on the active control lives only for this lookup.
        return Lifetimes.Using(lifetime =>
                               {
                                 IDataContext dataContext = ActionManager.DataContexts.CreateOnActiveControl(lifetime);
                                 foreach (ActionShortcut shortcut in allShortcuts)
                                 {
                                   // A single shortcut returns as soon as it yields an action, so
                                   // double shortcuts listed after it are not collected; the
                                   // caller reads that list only when no action comes back.
                                   SingleShortcut singleShortcut = shortcut as SingleShortcut;
                                   if (singleShortcut != null)
                                   {
                                     IExecutableAction action = CurrentEnry.GetActionByShortcut(singleShortcut, dataContext);
                                     if (action != null)
                                       return action;
                                   }
                                   else
                                     foundDoubleShortcuts.Add((DoubleShortcut) shortcut);
                                 }
                                 // Reached when no single shortcut resolves, even if double
                                 // shortcuts were collected; an Escape action returned here is
                                 // executed instead of waiting for a second keystroke.
                                 return GetSpecialAction(dataContext, keys);
                               });
      }
      else
        return Lifetimes.Using(
          lt =>
          {
            // No scheme shortcut starts with this keystroke, so only the special Escape action can
            // apply.
            IDataContext dataContext = ActionManager.DataContexts.CreateOnActiveControl(lt);
            return GetSpecialAction(dataContext, keys);
          });
    }

    /// <summary>
    /// Resolves the second keystroke of a pending sequence. Among the double shortcuts collected
    /// from the first keystroke, those whose second part accepts keys are asked for an action in
    /// list order, and the first non-null result is returned. Otherwise Escape is tried, so an
    /// enabled Escape action can still end the wait.
    /// </summary>
    private IExecutableAction GetAction(List<DoubleShortcut> doubleShortcuts, KeyboardShortcut keys)
    {
      return Lifetimes.Using(
        lifetime =>
        {
          IDataContext dataContext = ActionManager.DataContexts.CreateOnActiveControl(lifetime);
          StandaloneSchemeEntry entry = CurrentEnry;
          IExecutableAction action = doubleShortcuts
            .Where(doubleShortcut => doubleShortcut.SecondShortcut.Accept(keys))
            .SelectNotNull(doubleShortcut => entry.GetActionByShortcut(doubleShortcut, dataContext))
            .FirstOrDefault();
          return action ?? GetSpecialAction(dataContext, keys);
        });
    }

    /// <summary>
    /// Only Escape has a special action. It is returned only when Update reports it available in
    /// the given data context; otherwise, and for every other key, the result is null.
    /// </summary>
    private IExecutableAction GetSpecialAction(IDataContext dataContext, KeyboardShortcut keyboardShortcut)
    {
      if (keyboardShortcut.Accept(EscapeShortcut))
      {
        IExecutableAction action = ActionManager.GetExecutableAction(EscapeActionName);
        if (action != null)
          return action.Update(dataContext) ? action : null;
      }

      return null;
    }

    #region MessageFilter

    /// <summary>
    /// Returns true to swallow the message. Three flags collect the outcome: dispatchFurther false
    /// swallows it, messageProcessed marks it as consumed by an action so it is not held, and
    /// flushMessages replays everything held so far.
    /// </summary>
    public bool ProcessMessage(ref Message m)
    {
      // During a replay, held messages must reach their windows untouched, so nothing is
      // inspected.
      if (!myProcessMessages)
      {
        return false;
      }

      // Intersects the tracked modifiers with the mask of those currently down, so a modifier
      // released without its key-up reaching this filter is forgotten.
      myModifiers = myModifiers & KeyboardModifiersUtils.FetchModifiersMask(Control.ModifierKeys);

      bool dispatchFurther = true,
           flushMessages = false,
           messageProcessed = false;

      switch ((WindowsMessages)m.Msg)
      {
        case WindowsMessages.WM_KEYDOWN:
        case WindowsMessages.WM_SYSKEYDOWN:
        {
          // Keys.ProcessKey means an input method is handling the keystroke; the state switches to
          // IME and the message passes through without any shortcut lookup.
          if (m.WParam == (IntPtr)(int)Keys.ProcessKey)
          {
            myState = State.IME;
            break;
          }
          // A key that is not the composition key ends the input method's composition.
          if (myState == State.IME)
            myState = State.ReadingFirstShortcut;

          Keys keys = GetKeys(m.WParam, m.LParam);
          KeyboardShortcut shortcut = new KeyboardShortcut(keys, myModifiers);
          // The shortcut's modifiers are stored back, so a modifier pressed now stays tracked for
          // the keys that follow.
          myModifiers = shortcut.Modifiers;

          // A key press in a different window from the one that started the sequence abandons it.
          // Held messages are replayed and this key is dispatched normally without being looked
          // up.
          if (myInputHandle != IntPtr.Zero && myInputHandle != m.HWnd)
          {
            myInputHandle = IntPtr.Zero;
            myState = State.ReadingFirstShortcut;
            flushMessages = true;
            break;
          }

          switch (myState)
          {
            case State.ReadingFirstShortcut:
            {
              // GetAction fills this with the double shortcuts whose first keystroke is this one.
              List<DoubleShortcut> doubleShortcuts = new List<DoubleShortcut>();
              IExecutableAction action = GetAction(shortcut, ref doubleShortcuts);
              if (action != null)
              {
                // The action consumed the sequence, so held messages are discarded rather than
                // replayed, and the keystroke is swallowed.
                myMessages.Clear();
                ActionManager.ExecuteActionUnsafe(action);
                myInputHandle = IntPtr.Zero;
                dispatchFurther = false;
                messageProcessed = true;
              }
              else if (doubleShortcuts.Count > 0)
              {
                // The keystroke starts at least one two-keystroke shortcut. It is swallowed and
                // held, and its window is remembered so a key in another window cancels the wait.
                myInputHandle = m.HWnd;
                myDoubleShortcuts = doubleShortcuts;
                myState = State.ReadingSecondShortcut;
                dispatchFurther = false;
              }
              else if (shortcut.Key != 0)
              {
                // An ordinary key with no shortcut replays anything held and is itself let
                // through.
                myInputHandle = IntPtr.Zero;
                flushMessages = true;
              }
              else
              {
                // With Key 0, a modifier-only press, nothing is held; the window is only noted as
                // where a chord may be starting.
                myInputHandle = m.HWnd;
              }
              break;
            }
            case State.ReadingSecondShortcut:
            {
              // The second keystroke is matched only against the double shortcuts saved from the
              // first one.
              IExecutableAction action = GetAction(myDoubleShortcuts, shortcut);

              if (action != null)
              {
                ActionManager.ExecuteActionUnsafe(action);
                myState = State.ReadingFirstShortcut;
                myDoubleShortcuts = null;
                myMessages.Clear();
                dispatchFurther = false;
                messageProcessed = true;
                myInputHandle = IntPtr.Zero;
              }
              else
                if (shortcut.Key != 0)
                {
                  // A non-modifier key that completes no pending shortcut cancels the wait. The
                  // held first keystroke and anything after it are replayed, then this key passes
                  // through. A modifier-only press changes nothing, so the wait continues and a
                  // modified second keystroke can still match.
                  myInputHandle = IntPtr.Zero;
                  flushMessages = true;
                  myDoubleShortcuts = null;
                  myState = State.ReadingFirstShortcut;
                }
            }
              break;
            default:
              Logger.LogError("Unepected state {0}", myState);
              break;
          }
          break;
        }
        case WindowsMessages.WM_KEYUP:
        case WindowsMessages.WM_SYSKEYUP:
        {
          Keys keys = GetKeys(m.WParam, m.LParam);
          KeyboardShortcut shortcut = new KeyboardShortcut(keys);

          // A modifier key-up removes its modifier from the tracked set and passes through.
          if (shortcut.Key == 0)
          { //modifiers
            myModifiers &= ~shortcut.Modifiers;
          }
          else
          {
            // Non-modifier key-ups are always swallowed and held. With no sequence pending and no
            // modifier down they are replayed at once, so the target still gets them; during a
            // sequence they wait with the rest.
            if (myState == State.ReadingFirstShortcut && myModifiers == KeyboardModifiers.None)
              flushMessages = true;
            dispatchFurther = false;
          }
          break;
        }

        case WindowsMessages.WM_CHAR:
        case WindowsMessages.WM_SYSCHAR:
        case WindowsMessages.WM_SYSDEADCHAR:
          // While waiting for the second keystroke, character messages are held instead of typed.
          if (myState == State.ReadingSecondShortcut)
            dispatchFurther = false;
          break;

        case WindowsMessages.WM_LBUTTONDOWN:
          ProcessMouseClick(MouseButtons.Left, m.HWnd, m.LParam, ref dispatchFurther, ref flushMessages);
          break;

        case WindowsMessages.WM_RBUTTONDOWN:
          ProcessMouseClick(MouseButtons.Right, m.HWnd, m.LParam, ref dispatchFurther, ref flushMessages);
          break;

        case WindowsMessages.WM_MBUTTONDOWN:
          ProcessMouseClick(MouseButtons.Middle, m.HWnd, m.LParam, ref dispatchFurther, ref flushMessages);
          break;

        case WindowsMessages.WM_XBUTTONDOWN:
          // Bit 0x20 of WParam selects XButton1; otherwise the press is treated as XButton2.
          MouseButtons xButton = (m.WParam.ToInt32() & 0x20) != 0 ? MouseButtons.XButton1 : MouseButtons.XButton2;
          ProcessMouseClick(xButton, m.HWnd, m.LParam, ref dispatchFurther, ref flushMessages);
          break;
      }

      // Accumulate the keystrokes that we will "replay" to the target control if the state told us to.
      if ((!dispatchFurther) && (!messageProcessed))
        myMessages.Add(m);
      // Special case -> the target control should receive one keystroke
      if (flushMessages)
        FlushMessages();

      // Returning true stops the message from being dispatched any further.
      return !dispatchFurther;
    }

    /// <summary>
    /// Looks up a mouse-click shortcut for the pressed button at the click position, first with the
    /// exact tracked modifiers and then with their generic variants. The first shortcut whose
    /// Buttons include this button and that yields an action wins. A match runs the action, ends
    /// any pending keyboard sequence and swallows the click. Otherwise held messages are replayed
    /// and the click passes through.
    /// </summary>
    private void ProcessMouseClick(MouseButtons button, IntPtr hWnd, IntPtr lParam, ref bool bDispatchFurther, ref bool bFlushMessages)
    {
      // Read mouse coordinates stored in LPARAM: relative to the client area of the window clicked, taken to the screen
      uint l = unchecked ((uint)(int)lParam);
      // For example, lParam 0x00C80064 gives x = 100 and y = 200, both client coordinates of hWnd.
      int x = (int)(l & 0xffff);
      int y = (int)((l >> 16) & 0xffff);
      Control window = Control.FromChildHandle(hWnd);
      // When no managed control owns hWnd, the client coordinates are used unchanged as screen
      // coordinates.
      System.Drawing.Point point = window != null ? window.PointToScreen(new System.Drawing.Point(x, y)) : new System.Drawing.Point(x, y);
      StandaloneSchemeEntry entry = CurrentEnry;
      IExecutableAction action = null;
      Lifetimes.Using(lifetime =>
                      {
                        // The data context is built for what lies under the click, not for the
                        // focused control.
                        IDataContext dataContext = ActionManager.DataContexts.CreateAtScreenPoint(lifetime, new System.Windows.Point(point.X, point.Y));
                        IList<MouseClickShortcut> shortcuts = entry.GetMouseShortcutsByKeyboardModifiers(myModifiers);
                        action = null;
                        foreach (MouseClickShortcut shortcut in shortcuts)
                          if ((shortcut.Buttons & button) != 0)
                          {
                            action = entry.GetActionByShortcut(shortcut, dataContext);
                            if (action != null)
                              return;
                          }

                        //try to find corresponding shortcut using mask modifiers:
                        //e.g. for ctrl shortcut, the Meta+Ctrl modifiers will be triggered if Meta key modifier, or Viceversa
                        List<MouseClickShortcut> bestScoreShortcuts = new List<MouseClickShortcut>();
                        KeyboardModifiers[] arrModifiers = myModifiers.GenericModifiers();
                        if (arrModifiers != null)
                          foreach (KeyboardModifiers modifiers in arrModifiers)
                            bestScoreShortcuts.AddRange(entry.GetMouseShortcutsByKeyboardModifiers(modifiers));

                        if (bestScoreShortcuts.Count > 0)
                          foreach (MouseClickShortcut shortcut in bestScoreShortcuts)
                            if ((shortcut.Buttons & button) != 0)
                            {
                              action = entry.GetActionByShortcut(shortcut, dataContext);
                              if (action != null)
                                return;
                            }
                      });

      if (action != null)
      {
        ActionManager.ExecuteActionUnsafe(action);
        myState = State.ReadingFirstShortcut;
        myDoubleShortcuts = null;
        myMessages.Clear();

        bDispatchFurther = false;
        myInputHandle = IntPtr.Zero;

        return;
      }

      // No mouse shortcut matched, so the pending sequence's window is forgotten and held messages
      // are replayed.
      myInputHandle = IntPtr.Zero;
      bFlushMessages = true;
    }

    /// <summary>
    /// Converts WParam to a virtual key and, for Alt, Shift and Control, returns the side-specific
    /// code. Bit 24 of LParam, the extended-key flag, selects the right-hand key and its absence
    /// the left; for example, Keys.ControlKey with the flag set becomes Keys.RControlKey.
    /// </summary>
    private Keys GetKeys(IntPtr wParam, IntPtr lParam)
    {
      Keys keys = (Keys)(int)wParam;

      bool extended = (lParam.ToInt64() & (1 << 24)) != 0;

      // Sometimes, e.g. pressing Alt, we could receive general Alt, Ctrl or Shift key code.
      // In this case we should manually convert these keys to left or right key codes.
      switch (keys)
      {
        case Keys.Menu:
        case Keys.LMenu:
        case Keys.RMenu:
          keys = extended ? Keys.RMenu : Keys.LMenu;
          break;
        case Keys.ShiftKey:
        case Keys.LShiftKey:
        case Keys.RShiftKey:
          keys = extended ? Keys.RShiftKey : Keys.LShiftKey;
          break;
        case Keys.ControlKey:
        case Keys.LControlKey:
        case Keys.RControlKey:
          keys = extended ? Keys.RControlKey : Keys.LControlKey;
          break;
      }

      return keys;
    }

    /// <summary>
    /// Replays held messages in arrival order with SendMessageW, which delivers each one straight
    /// to its window. myProcessMessages is cleared first so ProcessMessage ignores anything it is
    /// called for during the replay, and the list is emptied afterwards.
    /// </summary>
    private void FlushMessages()
    {
      myProcessMessages = false;
      int count = myMessages.Count;

      for (int i = 0; i < count; i++)
      {
        Message m = myMessages[i];
        User32Dll.Helpers.SendMessageW(m.HWnd, (WindowsMessages)m.Msg, m.WParam, m.LParam);
      }

      myMessages.Clear();
      myProcessMessages = true;
    }
#endregion

    /// <summary>
    /// Supplies the scheme entry type that all of this manager's lookups use.
    /// </summary>
    protected override StandaloneSchemeEntry CreateSchemeEntry(ShortcutScheme scheme)
    {
      return new StandaloneSchemeEntry(scheme);
    }

    /// <summary>
    /// IME marks an input method composing text; the next key press that is not Keys.ProcessKey
    /// returns the machine to ReadingFirstShortcut.
    /// </summary>
    private enum State
    {
      ReadingFirstShortcut,
      ReadingSecondShortcut,
      IME
    }
  }

  /// <summary>
  /// Hooks the shortcut manager into the WinForms message loop: it is added as a message filter
  /// through the lifetime's bracket and removed when the lifetime ends.
  /// </summary>
  [ShellComponent(ProgramConfigurations.ALL)]
  internal class DotTraceShortcutsHandler : IMessageFilter
  {
    private readonly DotTraceShortcutManager myShortcutManager;
    private readonly IThreading myThreading;

    public DotTraceShortcutsHandler(Lifetime lifetime, DotTraceShortcutManager shortcutManager, IThreading threading)
    {
      myShortcutManager = shortcutManager;
      myThreading = threading;
      lifetime.AddBracket(() => System.Windows.Forms.Application.AddMessageFilter(this),
                          () => System.Windows.Forms.Application.RemoveMessageFilter(this));
    }

    /// <summary>
    /// The message is copied because a lambda cannot capture a ref parameter, then written back
    /// afterwards. ProcessMessage runs through the reentrancy guard; if TryExecute does not run it,
    /// result stays false and the message is dispatched normally.
    /// </summary>
    public bool PreFilterMessage(ref Message m)
    {
      if (myShortcutManager != null)
      {
        bool result = false;
        Message mCopy = m;
        myThreading.ReentrancyGuard.TryExecute("ProcessMessage", () => result = myShortcutManager.ProcessMessage(ref mCopy));
        m = mCopy;
        return result;
      }
      return false;
    }
  }
}
