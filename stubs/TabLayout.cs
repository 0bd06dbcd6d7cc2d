// Stand-in for the platform's data pipes (JetBrains.Common.Util.DataPipes): values that follow their sources, built from
// properties with transforms, null-safe selections and conditions; and for the standalone shell's tab layouts
// (JetBrains.Common.UI.Shell.Standalone.TabLayout): the layout in effect follows the layout mode (no snapshot, a snapshot
// opened, an invalid snapshot), named by the product. There are no tool windows here whose places a layout would keep.
using System;
using System.Windows;
using JetBrains.Application.Env.Components;
using JetBrains.Application;
using JetBrains.DataFlow;

namespace JetBrains.Common.Util.DataPipes
{
  /// <summary>A value, and the changes of the sources it is computed from.</summary>
  public interface IDataProvider<T>
  {
    T Value { get; }
    /// <summary>Calls the handler with the value after each change of a source, while the lifetime lasts.</summary>
    void Advise(Lifetime lifetime, Action<T> handler);
  }

  public sealed class DataProvider<T> : IDataProvider<T>
  {
    private readonly Func<T> myGet;
    private readonly Action<Lifetime, Action> myAdvise;

    public DataProvider(Func<T> get, Action<Lifetime, Action> advise)
    {
      myGet = get;
      myAdvise = advise;
    }

    public T Value { get { return myGet(); } }
    public void Advise(Lifetime lifetime, Action<T> handler) { myAdvise(lifetime, () => handler(Value)); }
  }

  /// <summary>The first half of a condition: the value while it is false.</summary>
  public sealed class IfFalseProvider<T>
  {
    internal IDataProvider<bool> Condition;
    internal IDataProvider<T> WhenFalse;

    public IDataProvider<T> Else(IDataProvider<T> whenTrue)
    {
      var condition = Condition;
      var whenFalse = WhenFalse;
      return new DataProvider<T>(() => condition.Value ? whenTrue.Value : whenFalse.Value, (lifetime, changed) =>
      {
        condition.Advise(lifetime, value => changed());
        whenFalse.Advise(lifetime, value => changed());
        whenTrue.Advise(lifetime, value => changed());
      });
    }
  }

  public static class DataProviders
  {
    public static IDataProvider<T> ToDataProvider<T>(this IProperty<T> property)
    {
      return new DataProvider<T>(() => property.Value, (lifetime, changed) => property.Change.Advise(lifetime, args => changed()));
    }

    public static IDataProvider<T> AsDataProvider<T>(this T value)
    {
      return new DataProvider<T>(() => value, (lifetime, changed) => { });
    }

    public static IDataProvider<TResult> Transform<T, TResult>(this IDataProvider<T> source, Func<T, TResult> transform)
    {
      return new DataProvider<TResult>(() => transform(source.Value), (lifetime, changed) => source.Advise(lifetime, value => changed()));
    }

    /// <summary>The transform of the value, or the fallback while the value is null.</summary>
    public static IDataProvider<TResult> TransformSafe<T, TResult>(this IDataProvider<T> source, Func<T, TResult> transform, TResult fallback) where T : class
    {
      return source.Transform(value => value == null ? fallback : transform(value));
    }

    /// <summary>The value of the property the value has (the default while the value is null), following that property too.</summary>
    public static IDataProvider<TResult> SelectSafe<T, TResult>(this IDataProvider<T> source, Func<T, IProperty<TResult>> select) where T : class
    {
      return new DataProvider<TResult>(() => source.Value == null ? default(TResult) : select(source.Value).Value, (lifetime, changed) =>
      {
        LifetimeDefinition inner = null;
        Action follow = () =>
        {
          if (inner != null) inner.Terminate();
          inner = Lifetimes.Define(lifetime);
          if (source.Value != null) select(source.Value).Change.Advise(inner.Lifetime, args => changed());
        };
        follow();
        source.Advise(lifetime, value => { follow(); changed(); });
      });
    }

    public static IfFalseProvider<T> IfFalse<T>(this IDataProvider<bool> condition, IDataProvider<T> whenFalse)
    {
      return new IfFalseProvider<T> {Condition = condition, WhenFalse = whenFalse};
    }
  }
}

namespace JetBrains.Common.UI.Shell.Standalone.TabLayout
{
  using JetBrains.Common.Util.DataPipes;

  public enum LayoutMode { None, SnapshotOpened, InvalidSnapshot }

  /// <summary>Puts the layout of the current mode in effect, on the UI thread as the mode changes.</summary>
  public abstract class SnapshotBasedLayoutSettingsManager
  {
    private readonly Property<string> myCurrentLayout = new Property<string>("CurrentLayout");

    protected SnapshotBasedLayoutSettingsManager(Lifetime lifetime, AnyProductSettingsLocation settingsLocation, IDataProvider<LayoutMode> layoutMode, IThreading threading)
    {
      myCurrentLayout.Value = LayoutOf(layoutMode.Value);
      layoutMode.Advise(lifetime, mode => threading.Queue(lifetime, "TabLayout", () => myCurrentLayout.Value = LayoutOf(layoutMode.Value)));
    }

    /// <summary>The name of the layout in effect.</summary>
    public IProperty<string> CurrentLayout { get { return myCurrentLayout; } }

    protected abstract string DefaultLayout { get; }
    protected abstract string EmptyLayout { get; }
    protected abstract string InvalidSnapshotLayout { get; }

    public virtual WindowState DefaultWindowState { get { return WindowState.Normal; } }

    private string LayoutOf(LayoutMode mode)
    {
      return mode == LayoutMode.SnapshotOpened ? DefaultLayout : mode == LayoutMode.InvalidSnapshot ? InvalidSnapshotLayout : EmptyLayout;
    }
  }
}
