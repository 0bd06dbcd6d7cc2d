// Stand-in for the platform's shortcut plumbing (JetBrains.UI.ActionSystem.ShortcutManager and the keyboard types):
// keyboard, double and mouse-click shortcuts parsed from the actions' shortcut strings, scheme entries that map them
// to actions, and the base of a shortcut manager that fills its entry from the action manager's actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;

namespace JetBrains.UI.ActionSystem.ShortcutManager
{
  /// <summary>An action as the action manager runs it: its Update against a data context says whether it is enabled.</summary>
  public interface IUpdatableAction
  {
    string Id { get; }
    bool Update(IDataContext context);
  }

  public interface IExecutableAction : IUpdatableAction
  {
    void Execute(IDataContext context);
  }

  /// <summary>Specific (left, right) and generic modifiers: a key message gives the specific ones, a shortcut string the generic ones.</summary>
  [Flags]
  public enum KeyboardModifiers
  {
    None = 0, LeftShift = 1, RightShift = 2, LeftControl = 4, RightControl = 8, LeftAlt = 16, RightAlt = 32,
    Shift = 64, Control = 128, Alt = 256
  }

  public static class KeyboardModifiersUtils
  {
    private static readonly KeyboardModifiers[,] ourGroups =
    {
      {KeyboardModifiers.LeftShift, KeyboardModifiers.RightShift, KeyboardModifiers.Shift},
      {KeyboardModifiers.LeftControl, KeyboardModifiers.RightControl, KeyboardModifiers.Control},
      {KeyboardModifiers.LeftAlt, KeyboardModifiers.RightAlt, KeyboardModifiers.Alt},
    };

    /// <summary>The modifiers that can stay pressed while <paramref name="modifierKeys"/> are held.</summary>
    public static KeyboardModifiers FetchModifiersMask(Keys modifierKeys)
    {
      var mask = KeyboardModifiers.None;
      if ((modifierKeys & Keys.Shift) != 0) mask |= KeyboardModifiers.LeftShift | KeyboardModifiers.RightShift | KeyboardModifiers.Shift;
      if ((modifierKeys & Keys.Control) != 0) mask |= KeyboardModifiers.LeftControl | KeyboardModifiers.RightControl | KeyboardModifiers.Control;
      if ((modifierKeys & Keys.Alt) != 0) mask |= KeyboardModifiers.LeftAlt | KeyboardModifiers.RightAlt | KeyboardModifiers.Alt;
      return mask;
    }

    public static KeyboardModifiers ToGeneric(this KeyboardModifiers modifiers)
    {
      var generic = KeyboardModifiers.None;
      for (int i = 0; i < ourGroups.GetLength(0); i++)
        if ((modifiers & (ourGroups[i, 0] | ourGroups[i, 1] | ourGroups[i, 2])) != 0) generic |= ourGroups[i, 2];
      return generic;
    }

    /// <summary>The generic forms to look specific modifiers up by; null where there are none to generalize.</summary>
    public static KeyboardModifiers[] GenericModifiers(this KeyboardModifiers modifiers)
    {
      var generic = modifiers.ToGeneric();
      return generic == modifiers ? null : new[] {generic};
    }
  }

  public sealed class KeyboardShortcut
  {
    /// <summary>A pressed key: a modifier key counts as a modifier (Key 0), any other as the key; modifier bits of <paramref name="keys"/> are generic modifiers.</summary>
    public KeyboardShortcut(Keys keys, KeyboardModifiers modifiers = KeyboardModifiers.None)
    {
      if ((keys & Keys.Shift) != 0) modifiers |= KeyboardModifiers.Shift;
      if ((keys & Keys.Control) != 0) modifiers |= KeyboardModifiers.Control;
      if ((keys & Keys.Alt) != 0) modifiers |= KeyboardModifiers.Alt;
      keys &= Keys.KeyCode;
      switch (keys)
      {
        case Keys.LShiftKey: modifiers |= KeyboardModifiers.LeftShift; break;
        case Keys.RShiftKey: modifiers |= KeyboardModifiers.RightShift; break;
        case Keys.ShiftKey: modifiers |= KeyboardModifiers.Shift; break;
        case Keys.LControlKey: modifiers |= KeyboardModifiers.LeftControl; break;
        case Keys.RControlKey: modifiers |= KeyboardModifiers.RightControl; break;
        case Keys.ControlKey: modifiers |= KeyboardModifiers.Control; break;
        case Keys.LMenu: modifiers |= KeyboardModifiers.LeftAlt; break;
        case Keys.RMenu: modifiers |= KeyboardModifiers.RightAlt; break;
        case Keys.Menu: modifiers |= KeyboardModifiers.Alt; break;
        default: Key = keys; break;
      }
      Modifiers = modifiers;
    }

    public Keys Key { get; private set; }
    public KeyboardModifiers Modifiers { get; private set; }

    /// <summary>Whether a press of <paramref name="other"/> is this shortcut: the same key, the same modifiers up to left and right.</summary>
    public bool Accept(KeyboardShortcut other)
    {
      return other != null && Key == other.Key && Modifiers.ToGeneric() == other.Modifiers.ToGeneric();
    }

    /// <summary>Parses "Control+Shift+K": modifiers Control, Shift, Alt, then a key name.</summary>
    public static KeyboardShortcut Parse(string text)
    {
      var modifiers = KeyboardModifiers.None;
      var parts = text.Split('+').Select(p => p.Trim()).ToArray();
      foreach (var part in parts.Take(parts.Length - 1))
        modifiers |= (KeyboardModifiers) Enum.Parse(typeof(KeyboardModifiers), part == "Ctrl" ? "Control" : part, true);
      return new KeyboardShortcut((Keys) Enum.Parse(typeof(Keys), parts.Last(), true), modifiers);
    }

    public override bool Equals(object obj) { var other = obj as KeyboardShortcut; return other != null && other.Key == Key && other.Modifiers == Modifiers; }
    public override int GetHashCode() { return (int) Key * 1024 + (int) Modifiers; }
    public override string ToString() { return Modifiers == KeyboardModifiers.None ? Key.ToString() : Modifiers.ToString().Replace(", ", "+") + "+" + Key; }
  }

  public abstract class ActionShortcut
  {
    /// <summary>Parses "Control+O" (single), "Control+K, Control+C" (double) or "Control+LeftClick" (mouse click).</summary>
    public static ActionShortcut Parse(string text)
    {
      var parts = text.Split(',');
      if (parts.Length == 2) return new DoubleShortcut(KeyboardShortcut.Parse(parts[0]), KeyboardShortcut.Parse(parts[1]));
      var last = text.Split('+').Last().Trim();
      if (!last.EndsWith("Click")) return new SingleShortcut(KeyboardShortcut.Parse(text));
      var modifiers = text.Length == last.Length ? KeyboardModifiers.None
        : KeyboardShortcut.Parse(text.Substring(0, text.Length - last.Length) + "A").Modifiers;
      return new MouseClickShortcut((MouseButtons) Enum.Parse(typeof(MouseButtons), last.Substring(0, last.Length - 5), true), modifiers);
    }
  }

  public sealed class SingleShortcut : ActionShortcut
  {
    public SingleShortcut(KeyboardShortcut shortcut) { Shortcut = shortcut; }
    public KeyboardShortcut Shortcut { get; private set; }
  }

  public sealed class DoubleShortcut : ActionShortcut
  {
    public DoubleShortcut(KeyboardShortcut first, KeyboardShortcut second) { FirstShortcut = first; SecondShortcut = second; }
    public KeyboardShortcut FirstShortcut { get; private set; }
    public KeyboardShortcut SecondShortcut { get; private set; }
  }

  public sealed class MouseClickShortcut : ActionShortcut
  {
    public MouseClickShortcut(MouseButtons buttons, KeyboardModifiers modifiers) { Buttons = buttons; Modifiers = modifiers; }
    public MouseButtons Buttons { get; private set; }
    public KeyboardModifiers Modifiers { get; private set; }
  }

  public enum ShortcutScheme { Idea, VS }

  public enum ShortcutScope { Global }

  /// <summary>The shortcuts of one scheme and the actions they run.</summary>
  public class SchemeEntry
  {
    private readonly List<KeyValuePair<ActionShortcut, IExecutableAction>> myShortcuts = new List<KeyValuePair<ActionShortcut, IExecutableAction>>();

    public SchemeEntry(ShortcutScheme scheme) { Scheme = scheme; }

    public ShortcutScheme Scheme { get; private set; }

    public virtual void AddShortcut(IExecutableAction action, ShortcutScope scope, ActionShortcut shortcut)
    {
      myShortcuts.Add(new KeyValuePair<ActionShortcut, IExecutableAction>(shortcut, action));
    }

    public virtual void RemoveShortcut(IExecutableAction action, ShortcutScope scope, ActionShortcut shortcut)
    {
      myShortcuts.Remove(new KeyValuePair<ActionShortcut, IExecutableAction>(shortcut, action));
    }

    /// <summary>The actions whose single shortcut a press of <paramref name="keys"/> is.</summary>
    public IEnumerable<IExecutableAction> GetActions(KeyboardShortcut keys)
    {
      return myShortcuts.Where(s => s.Key is SingleShortcut && ((SingleShortcut) s.Key).Shortcut.Accept(keys)).Select(s => s.Value);
    }
  }

  /// <summary>Keeps the entry of the selected scheme filled with the shortcuts of the action manager's actions.</summary>
  public abstract class ShortcutManagerBase<TEntry> where TEntry : SchemeEntry
  {
    protected ShortcutManagerBase(Lifetime lifetime, IActionManager actionManager)
    {
      ActionManager = actionManager;
      Func<SchemeEntry> entry = () => CurrentEnry;
      lifetime.AddBracket(() => ((ActionManager) actionManager).SchemeEntries.Add(entry), () => ((ActionManager) actionManager).SchemeEntries.Remove(entry));
    }

    public IActionManager ActionManager { get; private set; }
    public TEntry CurrentEnry { get; private set; }

    protected abstract TEntry CreateSchemeEntry(ShortcutScheme scheme);

    public void SelectShortcutScheme(ShortcutScheme scheme)
    {
      var entry = CreateSchemeEntry(scheme);
      foreach (var action in ((ActionManager) ActionManager).Actions)
        foreach (var shortcut in action.GetShortcuts(scheme))
          entry.AddShortcut(action, ShortcutScope.Global, ActionShortcut.Parse(shortcut));
      CurrentEnry = entry;
    }
  }
}
