/*
 * Shortcut scheme entry that keeps three lookup maps in addition to what the base SchemeEntry
 * records. Each AddShortcut or RemoveShortcut first updates the base, then the shortcut-to-action
 * map. After that it updates either the key map, for single and double keyboard shortcuts, or the
 * modifier map, for mouse clicks. The Get methods read these maps. A keystroke yields the
 * candidate shortcuts that start with it, and a shortcut yields the first of its actions that
 * reports itself enabled.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.ActionSystem.ShortcutManager;
using JetBrains.Util;

namespace JetBrains.dotTrace.Impl
{
  internal class StandaloneSchemeEntry : SchemeEntry
  {
    /// <summary>
    /// Keyed by a single shortcut's key or by a double shortcut's first key, so one keystroke finds
    /// every shortcut that begins with it.
    /// </summary>
    private readonly OneToListMap<KeyboardShortcut, ActionShortcut> myKeysToShortcutMap =
      new OneToListMap<KeyboardShortcut, ActionShortcut>();
    /// <summary>
    /// One shortcut can map to several actions; GetActionByShortcut tries them in list order.
    /// </summary>
    private readonly OneToListMap<ActionShortcut, IExecutableAction> myShortcutToActionMap =
      new OneToListMap<ActionShortcut, IExecutableAction>();
    private readonly OneToListMap<KeyboardModifiers, MouseClickShortcut> myKeysToMouseShortcutMap =
      new OneToListMap<KeyboardModifiers, MouseClickShortcut>();

    public StandaloneSchemeEntry(ShortcutScheme scheme) : base(scheme)
    {
    }

    public override void AddShortcut(IExecutableAction action, ShortcutScope scope, ActionShortcut shortcut)
    {
      base.AddShortcut(action, scope, shortcut);

      myShortcutToActionMap.AddValue(shortcut, action);

      // A shortcut of none of the three checked types is still recorded in myShortcutToActionMap
      // but in no key or modifier map.
      var singleShortcut = shortcut as SingleShortcut;
      if (singleShortcut != null)
        myKeysToShortcutMap.AddValue(singleShortcut.Shortcut, singleShortcut);

      var doubleShortcut = shortcut as DoubleShortcut;
      if (doubleShortcut != null)
        myKeysToShortcutMap.AddValue(doubleShortcut.FirstShortcut, doubleShortcut);

      var mouseShortcut = shortcut as MouseClickShortcut;
      if (mouseShortcut != null)
        myKeysToMouseShortcutMap.AddValue(mouseShortcut.Modifiers, mouseShortcut);
    }

    public override void RemoveShortcut(IExecutableAction action, ShortcutScope scope, ActionShortcut shortcut)
    {
      base.RemoveShortcut(action, scope, shortcut);

      // Removal mirrors AddShortcut step by step, with the same keys, so each map loses exactly
      // what was added.
      myShortcutToActionMap.RemoveValue(shortcut, action);

      var singleShortcut = shortcut as SingleShortcut;
      if (singleShortcut != null)
        myKeysToShortcutMap.RemoveValue(singleShortcut.Shortcut, singleShortcut);

      var doubleShortcut = shortcut as DoubleShortcut;
      if (doubleShortcut != null)
        myKeysToShortcutMap.RemoveValue(doubleShortcut.FirstShortcut, doubleShortcut);

      var mouseShortcut = shortcut as MouseClickShortcut;
      if (mouseShortcut != null)
        myKeysToMouseShortcutMap.RemoveValue(mouseShortcut.Modifiers, mouseShortcut);
    }

    public IExecutableAction GetActionByShortcut(ActionShortcut shortcut, IDataContext dataContext)
    {
      if (shortcut == null)
        return null;

      // Every action is cast to IUpdatableAction, so an action without it throws
      // InvalidCastException. The first whose Update returns true wins. For example, with two
      // actions on one shortcut, the first disabled and the second enabled, the second is
      // returned; if none is enabled, the result is null.
      foreach (IExecutableAction action in myShortcutToActionMap[shortcut])
      {
        if (((IUpdatableAction)action).Update(dataContext))
          return action;
      }
      return null;
    }

    public System.Collections.Generic.IList<ActionShortcut> GetShortcutsByFirstKeyboardShortcut(KeyboardShortcut shortcut)
    {
      return myKeysToShortcutMap[shortcut];
    }

    public System.Collections.Generic.IList<MouseClickShortcut> GetMouseShortcutsByKeyboardModifiers(KeyboardModifiers keys)
    {
      return myKeysToMouseShortcutMap[keys];
    }

  }
}
