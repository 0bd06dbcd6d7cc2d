// Stand-in for the application platform's component container (JetBrains.Application.Components): finds
// the [ShellComponent] and [EnvironmentComponent] classes of the loaded program assemblies and builds them
// by constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.DataFlow;
using JetBrains.Util.Logging;

namespace JetBrains.Application.Components
{
  public enum ComponentContainerState { CREATED, COMPOSING, READY, TERMINATED }

  public interface IComponentContainer
  {
    T GetComponent<T>() where T : class;
    T TryGetComponent<T>() where T : class;
  }

  public class ComponentContainer : IComponentContainer
  {
    private readonly Lifetime myLifetime;
    private readonly ComponentContainer myParent;
    private readonly List<object> myRegistered = new List<object>();
    private readonly Dictionary<Type, object> myBuilt = new Dictionary<Type, object>();
    private readonly HashSet<Type> myBuilding = new HashSet<Type>();
    private readonly HashSet<Type> myFailed = new HashSet<Type>();
    private readonly List<Type> myWaiting = new List<Type>();
    private List<Type> myComponentTypes = new List<Type>();

    /// <summary>A container whose parameters not served here are served by <paramref name="parent"/>.</summary>
    public ComponentContainer(Lifetime lifetime, string id, ComponentContainer parent = null)
    {
      myLifetime = lifetime;
      myParent = parent;
      Id = id;
      State = ComponentContainerState.CREATED;
      lifetime.AddAction(() => State = ComponentContainerState.TERMINATED);
    }

    public string Id { get; private set; }
    public ComponentContainerState State { get; private set; }

    public static ComponentContainer Current { get; private set; }

    /// <summary>Makes an instance built elsewhere what parameters of its type, its base types and its interfaces get.</summary>
    public void Register(object instance)
    {
      myRegistered.Add(instance);
    }

    /// <summary>Builds every [ShellComponent] class; <paramref name="include"/> leaves out the classes it refuses.
    /// The [EnvironmentComponent] classes are built once the environment has its product (<see cref="ComposeEnvironment"/>).</summary>
    public void Compose(Func<Type, bool> include = null)
    {
      State = ComponentContainerState.COMPOSING;
      Current = this;
      myComponentTypes = FindComponentTypes().Where(t => include == null || include(t)).ToList();
      foreach (var type in myComponentTypes.Where(t => t.IsDefined(typeof(ShellComponentAttribute), false) || t.IsDefined(typeof(ShellComponentImplementationAttribute), false)))
        TryBuild(type);
      State = ComponentContainerState.READY;
    }

    /// <summary>Builds the [EnvironmentComponent] classes, and the shell components that waited for a component registered
    /// with the product (its descriptor).</summary>
    internal void ComposeEnvironment()
    {
      myFailed.ExceptWith(myWaiting);
      foreach (var type in myWaiting.Concat(myComponentTypes.Where(t => t.IsDefined(typeof(EnvironmentComponentAttribute), false))).ToList())
        TryBuild(type);
    }

    /// <summary>Builds every class of the loaded program assemblies that carries the attribute (for a child container).</summary>
    public void ComposeComponents(Type attribute)
    {
      myComponentTypes = FindComponentTypes(attribute).ToList();
      foreach (var type in myComponentTypes)
        TryBuild(type);
      State = ComponentContainerState.READY;
    }

    public T GetComponent<T>() where T : class
    {
      return (T) Resolve(typeof(T), false);
    }

    public T TryGetComponent<T>() where T : class
    {
      return (T) Resolve(typeof(T), true);
    }

    public IEnumerable<T> GetComponents<T>()
    {
      return myRegistered.OfType<T>().Concat(myComponentTypes.Where(t => IsAssignable(typeof(T), t)).Select(TryBuild).OfType<T>()).Distinct();
    }

    private static IEnumerable<Type> FindComponentTypes(Type attribute = null)
    {
      return ProgramTypes().Where(type => !type.IsAbstract && !type.IsGenericTypeDefinition && IsComponent(type, attribute) && BuildScript.Application.Zones.Zones.IsIncluded(type));
    }

    /// <summary>The types of the loaded assemblies that use the platform, and the platform's own.</summary>
    internal static IEnumerable<Type> ProgramTypes()
    {
      var platform = typeof(ComponentContainer).Assembly;
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        if (assembly != platform && assembly.GetReferencedAssemblies().All(a => a.Name != platform.GetName().Name)) continue;
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        foreach (var type in types)
          yield return type;
      }
    }

    private static bool IsComponent(Type type, Type attribute)
    {
      try
      {
        return type.GetCustomAttributes(false).Any(a => attribute == null ? a is ShellComponentAttribute || a is ShellComponentImplementationAttribute || a is EnvironmentComponentAttribute : attribute.IsInstanceOfType(a));
      }
      catch (Exception) { return false; } // an attribute from an assembly that does not load here
    }

    /// <summary>Whether the component type is one of the type; a type that does not load (WPF under Mono) is none.</summary>
    private static bool IsAssignable(Type type, Type component)
    {
      try { return type.IsAssignableFrom(component); }
      catch (TypeLoadException) { return false; }
    }

    private object TryBuild(Type type)
    {
      object instance;
      if (myBuilt.TryGetValue(type, out instance)) return instance;
      if (myFailed.Contains(type)) return null;
      if (!myBuilding.Add(type)) throw new InvalidOperationException("Circular component dependency through " + type.FullName);
      try
      {
        var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
          .OrderByDescending(c => c.GetParameters().Length).First();
        var arguments = constructor.GetParameters().Select(ResolveParameter).ToArray();
        instance = constructor.Invoke(arguments);
        myBuilt[type] = instance;
        if (instance is IShellComponent) ((IShellComponent) instance).Init();
        var disposable = instance as IDisposable;
        if (disposable != null) myLifetime.AddDispose(disposable);
        return instance;
      }
      catch (Exception e)
      {
        myFailed.Add(type);
        var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
        if (State == ComponentContainerState.COMPOSING && inner is MissingComponentException) { myWaiting.Add(type); return null; }
        Logger.LogMessage(LoggingLevel.ERROR, "Component " + type.FullName + " was not created: " + inner);
        return null;
      }
      finally
      {
        myBuilding.Remove(type);
      }
    }

    private object ResolveParameter(ParameterInfo parameter)
    {
      var value = Resolve(parameter.ParameterType, parameter.IsOptional || parameter.GetCustomAttributes(typeof(System.Runtime.InteropServices.OptionalAttribute), false).Any());
      if (value == null && parameter.HasDefaultValue) return parameter.DefaultValue;
      return value;
    }

    private object Resolve(Type type, bool optional)
    {
      if (type == typeof(Lifetime)) return myLifetime;
      if (type == typeof(ComponentContainer) || type == typeof(IComponentContainer)) return this;
      if (type.IsGenericType)
      {
        var definition = type.GetGenericTypeDefinition();
        var argument = type.GetGenericArguments()[0];
        if (definition == typeof(IEnumerable<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>))
        {
          var items = GetType().GetMethod("GetComponents").MakeGenericMethod(argument).Invoke(this, null);
          return typeof(Enumerable).GetMethod("ToList").MakeGenericMethod(argument).Invoke(null, new[] {items});
        }
        if (definition == typeof(Lazy<>) || definition == typeof(Util.Lazy.Lazy<>))
        {
          var factory = typeof(ComponentContainer).GetMethod("LazyFactory", BindingFlags.NonPublic | BindingFlags.Instance)
            .MakeGenericMethod(argument).Invoke(this, null);
          return Activator.CreateInstance(type, factory);
        }
      }

      var registered = myRegistered.LastOrDefault(type.IsInstanceOfType);
      if (registered != null) return registered;
      foreach (var candidate in myComponentTypes.Where(t => IsAssignable(type, t)))
      {
        var instance = TryBuild(candidate);
        if (instance != null) return instance;
      }
      if (myParent != null) return myParent.Resolve(type, optional);
      if (optional) return null;
      throw new MissingComponentException("No component of type " + type.FullName);
    }

    private sealed class MissingComponentException : InvalidOperationException
    {
      public MissingComponentException(string message) : base(message) { }
    }

    private Func<T> LazyFactory<T>() where T : class
    {
      return () => (T) Resolve(typeof(T), false);
    }
  }
}

namespace JetBrains.Application
{
  /// <summary>The shell, whose components are those of the container composed last.</summary>
  public static class Shell
  {
    public static Components.IComponentContainer Instance { get { return Components.ComponentContainer.Current; } }
  }
}
