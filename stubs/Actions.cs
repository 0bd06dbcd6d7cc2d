// Stand-in for the platform's action system (JetBrains.ActionManagement, JetBrains.Application.UI.Actions*,
// JetBrains.Application.UI.ActionsRevised.Menu, JetBrains.UI.ActionsRevised, JetBrains.UI.Actions.ActionManager):
// the attributes and contracts of actions, handlers and groups, and the action manager that finds them in the
// program's assemblies (an action marked internal only in internal mode) and runs an action's Update and Execute
// against the data context of the focused control.
// An action's string id is its class name less an "ActionHandler" or "Action" ending ("OpenSnapshotAction" is
// "OpenSnapshot"); a group's id is its class name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.ActivityTrackingNew;
using JetBrains.Application.DataContext;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.UI.ActionSystem.ShortcutManager;
using JetBrains.Util.Logging;
using Revised = JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu
{
  public interface IAction { }

  [Flags]
  public enum ActionGroupInsertStyles { None = 0, Embedded = 1, Submenu = 2, Separated = 4 }

  [AttributeUsage(AttributeTargets.Class)]
  public class ActionGroupAttribute : Attribute
  {
    public ActionGroupAttribute(ActionGroupInsertStyles insertStyles = ActionGroupInsertStyles.None) { InsertStyles = insertStyles; }
    public ActionGroupInsertStyles InsertStyles { get; private set; }
    public string Text { get; set; }
    public int Id { get; set; }
  }

  /// <summary>A group that puts itself at the start of the group <typeparamref name="TGroup"/>.</summary>
  public interface IInsertFirst<TGroup> where TGroup : IAction { }

  /// <summary>A group that puts itself at the end of the group <typeparamref name="TGroup"/>.</summary>
  public interface IInsertLast<TGroup> where TGroup : IAction { }

  /// <summary>A group's constructor parameter of this type draws a divider at its place.</summary>
  public sealed class Separator { }

  /// <summary>Marks an action meant for the product's own developers: outside internal mode it is left out of the action system.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class InternalActionAttribute : Attribute { }
}

namespace JetBrains.Application.UI.Actions
{
  public class ActionPresentation : ActionManagement.ActionPresentation { }

  public class CheckedActionPresentation : ActionPresentation
  {
    public bool Checked { get; set; }
  }

  public delegate bool DelegateUpdate();
  public delegate void DelegateExecute();
}

namespace JetBrains.Application.UI.ActionsRevised.Menu
{
  using JetBrains.Application.UI.Actions;

  [AttributeUsage(AttributeTargets.Class)]
  public class ActionAttribute : Attribute
  {
    public ActionAttribute(string text) { Text = text; }
    public string Text { get; private set; }
    public int Id { get; set; }
    public Type Icon { get; set; }
    public string[] IdeaShortcuts { get; set; }
    public string[] VsShortcuts { get; set; }
  }

  public interface IExecutableAction : IAction
  {
    bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);
    void Execute(IDataContext context, DelegateExecute nextExecute);
  }

  public interface ICheckableAction : IAction
  {
    bool Update(IDataContext context, CheckedActionPresentation presentation);
    void Execute(IDataContext context);
  }
}

namespace JetBrains.UI.ActionsRevised
{
  public class ActionAttribute : Revised.ActionAttribute
  {
    public ActionAttribute(string text) : base(text) { }
    /// <summary>An action whose string id is given rather than taken from its class name.</summary>
    public ActionAttribute(string id, string text) : base(text) { ExplicitId = id; }
    public string ExplicitId { get; private set; }
  }

  public interface IExecutableAction : ActionManagement.IActionHandler, IAction { }
}

namespace JetBrains.ActionManagement
{
  public class ActionPresentation
  {
    public ActionPresentation() { Visible = true; }
    public string Text { get; set; }
    public bool Visible { get; set; }
  }

  public delegate bool DelegateUpdate();
  public delegate void DelegateExecute();

  /// <summary>Handles the actions it names (by default the one its class name names) ahead of the action's own class.</summary>
  public interface IActionHandler
  {
    bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);
    void Execute(IDataContext context, DelegateExecute nextExecute);
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ActionHandlerAttribute : Attribute
  {
    public ActionHandlerAttribute(params string[] actionIds) { ActionIds = actionIds; }
    public string[] ActionIds { get; private set; }
  }

  public interface IActionManager
  {
    DataContexts DataContexts { get; }
    IExecutableAction GetExecutableAction(string id);
    bool ExecuteAction(string id);
    IUpdatableAction GetUpdatableAction(string id);
    void ExecuteActionUnsafe(IExecutableAction action);
  }

  public class ActionManager : IActionManager
  {
    private readonly Dictionary<string, ActionEntry> myActions = new Dictionary<string, ActionEntry>();
    private readonly Dictionary<string, Type> myGroups = new Dictionary<string, Type>();
    internal readonly List<Func<SchemeEntry>> SchemeEntries = new List<Func<SchemeEntry>>();

    public ActionManager(Lifetime lifetime, ProductConfigurations productConfigurations, DataContexts dataContexts,
                         IShellLocks shellLocks, IActivityTracking activityTracking)
    {
      DataContexts = dataContexts;
      foreach (var type in Application.Components.ComponentContainer.ProgramTypes())
        if (type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition) Register(type);
    }

    public DataContexts DataContexts { get; private set; }
    internal IEnumerable<ActionEntry> Actions { get { return myActions.Values; } }

    public static string IdOf(Type type)
    {
      var explicitAction = (UI.ActionsRevised.ActionAttribute) Attribute.GetCustomAttribute(type, typeof(UI.ActionsRevised.ActionAttribute));
      if (explicitAction != null && explicitAction.ExplicitId != null) return explicitAction.ExplicitId;
      var handler = (ActionHandlerAttribute) Attribute.GetCustomAttribute(type, typeof(ActionHandlerAttribute));
      if (handler != null && handler.ActionIds.Length == 1) return handler.ActionIds[0];
      foreach (var ending in new[] {"ActionHandler", "Action"})
        if (type.Name.EndsWith(ending) && type.Name != ending) return type.Name.Substring(0, type.Name.Length - ending.Length);
      return type.Name;
    }

    public IExecutableAction GetExecutableAction(string id)
    {
      ActionEntry action;
      return myActions.TryGetValue(id, out action) ? action : null;
    }

    public IUpdatableAction GetUpdatableAction(string id) { return GetExecutableAction(id); }

    /// <summary>Runs the action on the focused control's data context where its Update enables it; says whether it ran.</summary>
    public bool ExecuteAction(string id)
    {
      var action = GetExecutableAction(id);
      if (action == null) throw new ArgumentException("No action " + id, "id");
      return Lifetimes.Using(lifetime =>
      {
        var context = DataContexts.CreateOnActiveControl(lifetime);
        if (!action.Update(context)) return false;
        action.Execute(context);
        return true;
      });
    }

    public bool ExecuteAction<T>() where T : IAction { return ExecuteAction(IdOf(typeof(T))); }

    /// <summary>Runs the action on the focused control's data context without asking its Update.</summary>
    public void ExecuteActionUnsafe(IExecutableAction action)
    {
      Lifetimes.Using(lifetime => action.Execute(DataContexts.CreateOnActiveControl(lifetime)));
    }

    /// <summary>The items of a group, in order: the groups inserted first, its constructor's parameters, the groups inserted last.
    /// An item is a <see cref="Separator"/>, a group's type or an action.</summary>
    internal IEnumerable<object> GetGroupItems(string groupId)
    {
      Type group;
      if (!myGroups.TryGetValue(groupId, out group)) throw new ArgumentException("No action group " + groupId, "groupId");
      var parameters = group.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First().GetParameters();
      var items = parameters.Select(p => p.ParameterType == typeof(Separator) ? new Separator()
        : myGroups.ContainsValue(p.ParameterType) ? (object) p.ParameterType : GetExecutableAction(IdOf(p.ParameterType)));
      return InsertedInto(group, typeof(IInsertFirst<>)).Concat(items.Where(i => i != null)).Concat(InsertedInto(group, typeof(IInsertLast<>)));
    }

    private IEnumerable<object> InsertedInto(Type group, Type insertion)
    {
      var target = insertion.MakeGenericType(group);
      return myGroups.Values.Where(target.IsAssignableFrom).OrderBy(t => t.FullName);
    }

    private void Register(Type type)
    {
      object[] attributes;
      try { attributes = type.GetCustomAttributes(false); }
      catch (Exception) { return; } // an attribute from an assembly that does not load here
      if (!Zones.IsIncluded(type) || attributes.OfType<InternalActionAttribute>().Any() && !Zones.IsActive(typeof(IInternalVisibilityZone))) return;
      foreach (var attribute in attributes)
      {
        var action = attribute as Revised.ActionAttribute;
        if (action != null) Entry(IdOf(type)).SetAction(type, action);
        var handler = attribute as ActionHandlerAttribute;
        if (handler != null)
          foreach (var id in handler.ActionIds.Length == 0 ? new[] {IdOf(type)} : handler.ActionIds)
            Entry(id).AddHandler(type);
        if (attribute is ActionGroupAttribute) myGroups[IdOf(type)] = type;
      }
    }

    private ActionEntry Entry(string id)
    {
      ActionEntry entry;
      if (!myActions.TryGetValue(id, out entry)) myActions[id] = entry = new ActionEntry(id);
      return entry;
    }
  }

  /// <summary>An action as the manager runs it: its handlers, then its own class, each created on first use.</summary>
  internal sealed class ActionEntry : IExecutableAction
  {
    private readonly List<Type> myTypes = new List<Type>();
    private readonly Dictionary<Type, object> myInstances = new Dictionary<Type, object>();
    private Revised.ActionAttribute myAttribute;

    public ActionEntry(string id) { Id = id; }

    public string Id { get; private set; }
    public string Text { get { return myAttribute != null ? myAttribute.Text : Id; } }

    public void SetAction(Type type, Revised.ActionAttribute attribute) { myAttribute = attribute; myTypes.Add(type); }
    public void AddHandler(Type type) { myTypes.Insert(0, type); }

    public IEnumerable<string> GetShortcuts(ShortcutScheme scheme)
    {
      if (myAttribute == null) return new string[0];
      return (scheme == ShortcutScheme.Idea ? myAttribute.IdeaShortcuts : myAttribute.VsShortcuts) ?? new string[0];
    }

    public bool Update(IDataContext context) { return Update(context, new Application.UI.Actions.CheckedActionPresentation {Text = Text}); }

    /// <summary>An exception from the action's Update or Execute is reported (logged, so the exception reporters get it), and the program goes on.</summary>
    public bool Update(IDataContext context, Application.UI.Actions.CheckedActionPresentation presentation) { return Logger.Catch(() => Update(0, context, presentation)) ?? false; }

    public void Execute(IDataContext context) { Logger.Catch(() => Execute(0, context)); }

    private bool Update(int index, IDataContext context, Application.UI.Actions.CheckedActionPresentation presentation)
    {
      if (index >= myTypes.Count) return false;
      var part = Instance(myTypes[index]);
      var handler = part as IActionHandler;
      if (handler != null) return handler.Update(context, presentation, () => Update(index + 1, context, presentation));
      var executable = part as Revised.IExecutableAction;
      if (executable != null) return executable.Update(context, presentation, () => Update(index + 1, context, presentation));
      return ((Revised.ICheckableAction) part).Update(context, presentation);
    }

    private void Execute(int index, IDataContext context)
    {
      if (index >= myTypes.Count) return;
      var part = Instance(myTypes[index]);
      var handler = part as IActionHandler;
      if (handler != null) handler.Execute(context, () => Execute(index + 1, context));
      else if (part is Revised.IExecutableAction) ((Revised.IExecutableAction) part).Execute(context, () => Execute(index + 1, context));
      else ((Revised.ICheckableAction) part).Execute(context);
    }

    private object Instance(Type type)
    {
      object instance;
      // A handler whose constructor takes a string is handed the id it runs for.
      if (!myInstances.TryGetValue(type, out instance))
        myInstances[type] = instance = type.GetConstructor(new[] {typeof(string)}) != null ? Activator.CreateInstance(type, Id) : Activator.CreateInstance(type, true);
      return instance;
    }

    public bool IsCheckable { get { return myTypes.Any(typeof(Revised.ICheckableAction).IsAssignableFrom); } }
  }
}

namespace JetBrains.ActionManagement
{
  public static class ActionManagerEx
  {
    /// <summary>Runs the action of the class <typeparamref name="T"/>, as <see cref="IActionManager.ExecuteAction"/> does.</summary>
    public static bool ExecuteAction<T>(this IActionManager manager) { return manager.ExecuteAction(ActionManager.IdOf(typeof(T))); }
  }
}

namespace JetBrains.UI.Actions.ActionManager
{
  using JetBrains.ActionManagement;

  public static class ActionManagerShortcuts
  {
    /// <summary>Runs the first action, enabled on the focused control's data context, that a press of <paramref name="keys"/>
    /// is a single shortcut of in the selected scheme; with <paramref name="onlyUpdate"/> only says whether there is one.</summary>
    public static bool ExecuteShortcut(this ActionManagement.ActionManager manager, Keys keys, bool onlyUpdate)
    {
      var pressed = new KeyboardShortcut(keys);
      return Lifetimes.Using(lifetime =>
      {
        var context = manager.DataContexts.CreateOnActiveControl(lifetime);
        var action = manager.SchemeEntries.Select(e => e()).Where(e => e != null)
          .SelectMany(e => e.GetActions(pressed)).FirstOrDefault(a => a.Update(context));
        if (action == null) return false;
        if (!onlyUpdate) action.Execute(context);
        return true;
      });
    }
  }
}
