// Stand-ins for outside platform pieces the console profiler calls: JetBrains.Application.Threading (IThreading, ShellLocks), JetBrains.Application.Progress,
// JetBrains.Application.Updates (finds no update), JetBrains.Interop.WinApi (message box hooks, HRESULTs; no dialog
// is ever shown here), JetBrains.Collections.Viewable and the properties of JetBrains.DataFlow.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    object Lock { get; }
  }

  /// <summary>The one lock the profiling run shares between its threads.</summary>
  public sealed class ShellLocks : IThreading
  {
    public object Lock { get; } = new object();
  }
}

namespace JetBrains.Application.Progress
{
  public interface IProgressIndicator
  {
    bool IsCanceled { get; }
  }

  public sealed class NullProgressIndicator : IProgressIndicator
  {
    public static IProgressIndicator Create() => new NullProgressIndicator();
    public bool IsCanceled => false;
  }
}

namespace JetBrains.Application.Updates
{
  public enum ProductDetails { DotTraceConsoleProfiler, DotTracePerformanceViewer }

  /// <summary>The update service is not reachable from here: no update is ever found.</summary>
  public static class UpdatesManager
  {
    public static bool CheckForConsoleUpdates(ProductDetails product) => false;
  }
}

namespace JetBrains.Interop.WinApi
{
  public enum DialogBoxCommandId { IDOK = 1, IDCANCEL = 2, IDABORT = 3, IDRETRY = 4, IDIGNORE = 5, IDYES = 6, IDNO = 7 }

  [Flags]
  public enum MessageBoxFlags : uint
  {
    MB_OK = 0, MB_OKCANCEL = 1, MB_ABORTRETRYIGNORE = 2, MB_YESNOCANCEL = 3, MB_YESNO = 4, MB_RETRYCANCEL = 5,
    MB_CANCELTRYCONTINUE = 6, MB_TypeMask = 0xF
  }

  public delegate DialogBoxCommandId? MessageBoxHandler(IntPtr owner, string text, string caption, MessageBoxFlags flags);

  /// <summary>Answers message boxes instead of showing them, while the handler's lifetime lives.</summary>
  public static class MessageBoxHandlers
  {
    private static readonly List<MessageBoxHandler> ourHandlers = new List<MessageBoxHandler>();

    public static void AddHandler(Lifetime lifetime, MessageBoxHandler handler)
    {
      lock (ourHandlers) ourHandlers.Add(handler);
      lifetime.OnTermination(() => { lock (ourHandlers) ourHandlers.Remove(handler); });
    }

    /// <summary>The answer of the latest handler, or null where none answers.</summary>
    public static DialogBoxCommandId? Show(string text, string caption, MessageBoxFlags flags)
    {
      lock (ourHandlers)
        for (var i = ourHandlers.Count - 1; i >= 0; i--)
          if (ourHandlers[i](IntPtr.Zero, text, caption, flags) is DialogBoxCommandId answer)
            return answer;
      return null;
    }
  }

  public enum HResults : uint
  {
    S_OK = 0,
    E_FAIL = 0x80004005,
    E_SAMPLING_NET_CORE_31_NEEDED = 0x80040301
  }
}

namespace JetBrains.Collections.Viewable
{
  public enum AddRemove { Add, Remove }

  public sealed class AddRemoveEventArgs<T>
  {
    public AddRemoveEventArgs(AddRemove action, T value) { Action = action; Value = value; }
    public AddRemove Action { get; }
    public T Value { get; }
  }

  /// <summary>A set whose changes are signalled before they happen.</summary>
  public sealed class ViewableSet<T>
  {
    private readonly List<T> myItems = new List<T>();
    public DataFlow.Signal<AddRemoveEventArgs<T>> BeforeAddRemove { get; } = new DataFlow.Signal<AddRemoveEventArgs<T>>();
    private readonly Dictionary<T, LifetimeDefinition> myItemLifetimes = new Dictionary<T, LifetimeDefinition>();
    private readonly List<(Lifetime, Action<Lifetime, T>)> myViewers = new List<(Lifetime, Action<Lifetime, T>)>();

    public T[] Items { get { lock (myItems) return myItems.ToArray(); } }

    /// <summary>
    /// An item that is already held is stored a second time in this stub. The signal still fires,
    /// and the item's earlier lifetime is replaced without being ended. The library's set instead
    /// keeps one copy and changes nothing on a duplicate add.
    /// </summary>
    public void Add(T item)
    {
      BeforeAddRemove.Fire(new AddRemoveEventArgs<T>(AddRemove.Add, item));
      (Lifetime, Action<Lifetime, T>)[] viewers;
      var definition = new LifetimeDefinition();
      lock (myItems)
      {
        myItems.Add(item);
        myItemLifetimes[item] = definition;
        viewers = myViewers.ToArray();
      }
      foreach (var (lifetime, viewer) in viewers)
        if (lifetime.IsAlive) viewer(definition.Lifetime, item);
    }

    public void Remove(T item)
    {
      LifetimeDefinition definition;
      lock (myItems)
      {
        if (!myItems.Contains(item)) return;
        definition = myItemLifetimes[item];
      }
      BeforeAddRemove.Fire(new AddRemoveEventArgs<T>(AddRemove.Remove, item));
      lock (myItems)
      {
        myItems.Remove(item);
        myItemLifetimes.Remove(item);
      }
      definition.Terminate();
    }

    /// <summary>Calls the viewer for each item, now and later, with a lifetime that ends when the item goes.</summary>
    public void ForEachItemFreeThreaded(Lifetime lifetime, Action<Lifetime, T> viewer)
    {
      KeyValuePair<T, LifetimeDefinition>[] items;
      lock (myItems)
      {
        myViewers.Add((lifetime, viewer));
        items = new List<KeyValuePair<T, LifetimeDefinition>>(myItemLifetimes).ToArray();
      }
      foreach (var item in items) viewer(item.Value.Lifetime, item.Key);
    }
  }
}

namespace JetBrains.DataFlow
{
  public sealed class Signal<T>
  {
    private readonly List<Action<T>> myHandlers = new List<Action<T>>();

    public void Advise(Lifetime lifetime, Action<T> handler)
    {
      lock (myHandlers) myHandlers.Add(handler);
      lifetime.OnTermination(() => { lock (myHandlers) myHandlers.Remove(handler); });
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
    public bool HasOld { get; }
    public T Old { get; }
    public T New { get; }
  }

  public interface IProperty<T>
  {
    T Value { get; set; }
    Signal<PropertyChangedEventArgs<T>> Change { get; }
  }

  public sealed class Property<T> : IProperty<T>
  {
    private T myValue;
    public Property(string id, T value) { Id = id; myValue = value; }
    public string Id { get; }
    public Signal<PropertyChangedEventArgs<T>> Change { get; } = new Signal<PropertyChangedEventArgs<T>>();

    public T Value
    {
      get => myValue;
      set
      {
        var old = myValue;
        if (Equals(old, value)) return;
        myValue = value;
        Change.Fire(new PropertyChangedEventArgs<T>(true, old, value));
      }
    }
  }

  public static class SignalEx
  {
    /// <summary>Calls the handler on each change that sets a new value.</summary>
    public static void Advise_HasNew<T>(this Signal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler) =>
      change.Advise(lifetime, handler);
  }
}
