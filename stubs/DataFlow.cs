// Stand-in for JetBrains.DataFlow: lifetimes (nested scopes that run their end actions on termination),
// signals and observable properties (the GetValue extension of a property in JetBrains.Util).
using System;
using System.Collections.Generic;

namespace JetBrains.DataFlow
{
  public class Lifetime
  {
    private readonly List<Action> myEndActions = new List<Action>();
    private readonly string myName;

    internal Lifetime(string name) { myName = name; }

    public bool IsTerminated { get; private set; }

    public void AddAction(Action action)
    {
      if (IsTerminated) action();
      else myEndActions.Add(action);
    }

    public void AddDispose(IDisposable disposable)
    {
      if (disposable != null) AddAction(disposable.Dispose);
    }

    public void AddBracket(Action opening, Action closing)
    {
      opening();
      AddAction(closing);
    }

    internal void Terminate()
    {
      if (IsTerminated) return;
      IsTerminated = true;
      for (int i = myEndActions.Count - 1; i >= 0; i--) myEndActions[i]();
      myEndActions.Clear();
    }

    public override string ToString() { return myName; }
  }

  public sealed class EternalLifetime
  {
    public static readonly Lifetime Instance = new Lifetime("Eternal");
  }

  public sealed class LifetimeDefinition
  {
    internal LifetimeDefinition(Lifetime lifetime) { Lifetime = lifetime; }
    public Lifetime Lifetime { get; private set; }
    public void Terminate() { Lifetime.Terminate(); }
  }

  public static class Lifetimes
  {
    public static LifetimeDefinition Define(Lifetime parent, string name = null)
    {
      var definition = new LifetimeDefinition(new Lifetime(name));
      parent.AddAction(definition.Terminate);
      return definition;
    }

    public static void Using(Action<Lifetime> action)
    {
      var definition = Define(EternalLifetime.Instance, "Using");
      try { action(definition.Lifetime); }
      finally { definition.Terminate(); }
    }

    public static T Using<T>(Func<Lifetime, T> func)
    {
      var definition = Define(EternalLifetime.Instance, "Using");
      try { return func(definition.Lifetime); }
      finally { definition.Terminate(); }
    }
  }

  /// <summary>Handlers called on each value fired, while their lifetime lasts.</summary>
  public sealed class Signal<T>
  {
    private readonly List<Action<T>> myHandlers = new List<Action<T>>();

    public void Advise(Lifetime lifetime, Action<T> handler)
    {
      lock (myHandlers) myHandlers.Add(handler);
      lifetime.AddAction(() => { lock (myHandlers) myHandlers.Remove(handler); });
    }

    public void Fire(T value)
    {
      Action<T>[] handlers;
      lock (myHandlers) handlers = myHandlers.ToArray();
      foreach (var handler in handlers) handler(value);
    }
  }

  public sealed class PropertyChangedEventArgs<T>
  {
    public PropertyChangedEventArgs(bool hasOld, T old, T @new) { HasOld = hasOld; Old = old; New = @new; }
    public bool HasOld { get; private set; }
    /// <summary>Every change sets a new value.</summary>
    public bool HasNew { get { return true; } }
    public T Old { get; private set; }
    public T New { get; private set; }
  }

  public interface IProperty<T>
  {
    T Value { get; set; }
    void SetValue(T value);
    Signal<PropertyChangedEventArgs<T>> Change { get; }
  }

  public class Property<T> : IProperty<T>, IDisposable
  {
    private T myValue;

    public Property(string name, T value = default(T))
    {
      Name = name;
      myValue = value;
      Change = new Signal<PropertyChangedEventArgs<T>>();
    }

    public Property(Lifetime lifetime, string name, T value = default(T)) : this(name, value) { }

    public string Name { get; private set; }
    public Signal<PropertyChangedEventArgs<T>> Change { get; private set; }

    public T Value
    {
      get { return myValue; }
      set { SetValue(value); }
    }

    public void SetValue(T value)
    {
      var old = myValue;
      if (EqualityComparer<T>.Default.Equals(old, value)) return;
      myValue = value;
      Change.Fire(new PropertyChangedEventArgs<T>(true, old, value));
    }

    public void Dispose() { Change = new Signal<PropertyChangedEventArgs<T>>(); }
  }

  public static partial class PropertyEx
  {
    /// <summary>Sets the value while the lifetime lasts; the old value comes back when it ends.</summary>
    public static void SetValue<T>(this IProperty<T> property, Lifetime lifetime, T value)
    {
      var old = property.Value;
      lifetime.AddBracket(() => property.Value = value, () => property.Value = old);
    }

    /// <summary>Calls the handler with each value that is not null, now and on each change, for a lifetime that ends with the value.</summary>
    public static void ForEachValue_NotNull<T>(this IProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler) where T : class
    {
      LifetimeDefinition current = null;
      Action<T> take = value =>
      {
        if (current != null) current.Terminate();
        current = value == null ? null : Lifetimes.Define(lifetime);
        if (value != null) handler(current.Lifetime, value);
      };
      take(property.Value);
      property.Change.Advise(lifetime, args => take(args.New));
    }
  }

  public static class SignalEx
  {
    /// <summary>Calls the handler on each change that sets a new value.</summary>
    public static void Advise_HasNew<T>(this Signal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
    {
      change.Advise(lifetime, handler);
    }

    /// <summary>Calls the handler on each change to a value that is not null.</summary>
    public static void Advise_NewNotNull<T>(this Signal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler) where T : class
    {
      change.Advise(lifetime, e => { if (e.New != null) handler(e); });
    }
  }

  public static partial class PropertyEx
  {
    /// <summary>A flag that holds whether the property's value meets the condition, while the lifetime lasts.</summary>
    public static IProperty<bool> MakeFlag<T>(this IProperty<T> source, Lifetime lifetime, Func<T, bool> condition, string name)
    {
      var flag = new Property<bool>(name, condition(source.Value));
      source.Change.Advise(lifetime, e => flag.Value = condition(e.New));
      return flag;
    }

    /// <summary>Sets the target to the source's value now and on each change, while the lifetime lasts.</summary>
    public static void FlowInto<T>(this IProperty<T> source, Lifetime lifetime, IProperty<T> target)
    {
      target.Value = source.Value;
      source.Change.Advise(lifetime, e => target.Value = e.New);
    }

    /// <summary>Calls the handler with the value now and with each new one, each with a lifetime that ends when the value changes.</summary>
    public static void ForEachValue<T>(this IProperty<T> source, Lifetime lifetime, Action<Lifetime, T> handler)
    {
      var current = Lifetimes.Define(lifetime);
      handler(current.Lifetime, source.Value);
      source.Change.Advise(lifetime, e =>
      {
        current.Terminate();
        current = Lifetimes.Define(lifetime);
        handler(current.Lifetime, e.New);
      });
    }
  }
}

namespace JetBrains.Util
{
  public static class PropertyEx
  {
    public static T GetValue<T>(this DataFlow.IProperty<T> property) { return property.Value; }
  }
}
