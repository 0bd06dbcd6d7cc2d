// Stand-in for the outside dependency injection library BeatyBit.Armature: a builder that is told how to treat
// each type (an instance, a class to create, itself) and builds objects by constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BeatyBit.Armature.Main;

namespace BeatyBit.Armature
{
  /// <summary>
  /// Builds objects from a table of rules keyed by type, filled through Treat: a fixed instance, a
  /// new object on each build, or with AsSingleton one lazily created object. Create takes the
  /// constructor with most parameters and builds each argument by its rule, else uses its default
  /// or null.
  /// </summary>
  public sealed class Builder
  {
    internal readonly Dictionary<Type, Func<object>> Rules = new Dictionary<Type, Func<object>>();

    public TreatingTuner<T> Treat<T>() => new TreatingTuner<T>(this);

    public T Build<T>() => (T) Build(typeof(T));

    public object Build(Type type)
    {
      if (Rules.TryGetValue(type, out var rule)) return rule();
      throw new InvalidOperationException("Armature: no rule builds " + type.FullName);
    }

    internal object Create(Type type)
    {
      var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
      var args = constructor.GetParameters().Select(p =>
      {
        if (Rules.ContainsKey(p.ParameterType)) return Build(p.ParameterType);
        if (p.IsDefined(typeof(OptionalAttribute)) || p.HasDefaultValue) return p.HasDefaultValue ? p.DefaultValue : null;
        throw new InvalidOperationException("Armature: cannot build " + type.Name + ": no rule builds its parameter " + p.Name + " of " + p.ParameterType.Name);
      }).ToArray();
      try
      {
        return constructor.Invoke(args);
      }
      catch (TargetInvocationException e)
      {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        throw;
      }
    }
  }
}

namespace BeatyBit.Armature.Main
{
  public sealed class TreatingTuner<T>
  {
    private readonly Builder myBuilder;
    internal TreatingTuner(Builder builder) { myBuilder = builder; }

    public void AsInstance(T instance) => myBuilder.Rules[typeof(T)] = () => instance;

    public CreationTuner AsCreated<TImpl>() where TImpl : T => new CreationTuner(myBuilder, typeof(T), typeof(TImpl));

    public CreationTuner AsIs() => new CreationTuner(myBuilder, typeof(T), typeof(T));
  }

  /// <summary>Creates the class on each build, or once with AsSingleton.</summary>
  public sealed class CreationTuner
  {
    private readonly Builder myBuilder;
    private readonly Type myKey;
    private readonly Type myImplementation;

    internal CreationTuner(Builder builder, Type key, Type implementation)
    {
      myBuilder = builder;
      myKey = key;
      myImplementation = implementation;
      builder.Rules[key] = () => builder.Create(implementation);
    }

    public void AsSingleton()
    {
      var instance = new Lazy<object>(() => myBuilder.Create(myImplementation));
      myBuilder.Rules[myKey] = () => instance.Value;
    }
  }
}
