// Stand-in for the outside library JetBrains.Lifetimes (Lifetime, LifetimeDefinition), the lifetime helper
// TransientLifetime of JetBrains.Common.Util, and the signals of JetBrains.DataFlow.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.Lifetimes
{
  /// <summary>A span of time; actions added to it run in reverse order when it ends.</summary>
  public class Lifetime
  {
    private readonly List<Action> myActions = new List<Action>();
    private readonly object myLock = new object();

    public bool IsAlive { get; private set; } = true;

    public void OnTermination(Action action)
    {
      lock (myLock)
        if (IsAlive)
        {
          myActions.Add(action);
          return;
        }
      action();
    }

    internal void Terminate()
    {
      Action[] actions;
      lock (myLock)
      {
        if (!IsAlive) return;
        IsAlive = false;
        actions = myActions.ToArray();
        myActions.Clear();
      }
      for (var i = actions.Length - 1; i >= 0; i--) actions[i]();
    }

    public static T Using<T>(Func<Lifetime, T> action)
    {
      using (var definition = new LifetimeDefinition())
        return action(definition.Lifetime);
    }
  }

  public class LifetimeDefinition : IDisposable
  {
    public Lifetime Lifetime { get; } = new Lifetime();
    public void Terminate() => Lifetime.Terminate();
    public void Dispose() => Terminate();
    public static implicit operator Lifetime(LifetimeDefinition definition) => definition.Lifetime;
  }
}

namespace JetBrains.Common.Util
{
  /// <summary>A named lifetime that ends when disposed.</summary>
  public sealed class TransientLifetime : LifetimeDefinition
  {
    public TransientLifetime(string name = null) { Name = name; }
    public string Name { get; }
  }
}

namespace JetBrains.DataFlow
{
  public interface ISimpleSignal
  {
    void Fire(object cookie = null);
    void Advise(Lifetime lifetime, Action handler);
  }

  /// <summary>A signal without a value; handlers stay while their lifetime lives.</summary>
  public sealed class SimpleSignal : ISimpleSignal
  {
    private readonly List<Action> myHandlers = new List<Action>();

    public SimpleSignal(string name) { Name = name; }
    public string Name { get; }

    public void Fire(object cookie = null)
    {
      Action[] handlers;
      lock (myHandlers) handlers = myHandlers.ToArray();
      foreach (var handler in handlers) handler();
    }

    public void Advise(Lifetime lifetime, Action handler)
    {
      lock (myHandlers) myHandlers.Add(handler);
      lifetime.OnTermination(() => { lock (myHandlers) myHandlers.Remove(handler); });
    }
  }
}
