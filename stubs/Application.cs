// Stand-in for the application platform's core (JetBrains.Application, .Env, .Environment, .CommandLine, JetBrains.ComponentModel):
// component attributes, the application descriptor contract, the host command line, the environment and the one-time initialisation's base.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using JetBrains.Application.Components;
using JetBrains.DataFlow;
using JetBrains.Util;

namespace JetBrains.Application
{
  public enum Sharing { PRODUCT, GLOBAL }

  [Flags]
  public enum ProgramConfigurations { STANDALONE = 1, DOTTRACE = 2, ULTIMATE = 4, ALL = STANDALONE | DOTTRACE | ULTIMATE }

  /// <summary>A class the component container builds in the shell.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ShellComponentAttribute : Attribute
  {
    public ShellComponentAttribute(ProgramConfigurations configurations = ProgramConfigurations.ALL) { Configurations = configurations; }
    public ProgramConfigurations Configurations { get; private set; }
  }

  /// <summary>The older platform's marks of a shell component, which the container builds as a [ShellComponent] and then
  /// starts (<see cref="IShellComponent.Init"/>).</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ShellComponentInterfaceAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Class)]
  public class ShellComponentImplementationAttribute : Attribute
  {
    public ProgramConfigurations programConfigurations;
  }

  public interface IShellComponent : IDisposable
  {
    void Init();
  }

  /// <summary>A class the component container builds in the environment.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class EnvironmentComponentAttribute : Attribute
  {
    public EnvironmentComponentAttribute(Sharing sharing = Sharing.PRODUCT) { Sharing = sharing; }
    public Sharing Sharing { get; private set; }
  }

  public interface IApplicationDescriptor
  {
    string ProductName { get; }
    Icon ProductIcon { get; }
    object IssueTracker { get; }
    Assembly AllAssembliesResourceAssembly { get; }
    string AllAssembliesResourceName { get; }
    string SampleErrorReport { get; }
    Uri UpdatesFilterUri { get; }
  }

  public static class Defines
  {
    public static bool IsModeReportExceptions { get; set; }
  }

  public interface ICommandLine
  {
    IList<string> NonKeyedParameters { get; }
    bool IsKeyDefined(string key, bool caseSensitive);
    /// <summary>The value of a <c>/key:value</c> argument (the key in any case); null where it is not given.</summary>
    string TryGetKeyValue(string key);
  }

  /// <summary>The process command line: <c>/key</c>, <c>-key</c>, <c>/key:value</c> or <c>/key=value</c>, the rest positional.</summary>
  public class HostCommandLine : ICommandLine
  {
    private readonly Dictionary<string, string> myKeys = new Dictionary<string, string>();

    public HostCommandLine(FileSystemPath currentDirectory, string[] args)
    {
      CurrentDirectory = currentDirectory;
      NonKeyedParameters = new List<string>();
      foreach (var arg in args)
      {
        var key = CommandLine.CommandLineKeys.TryParseKey(arg);
        if (key == null)
        {
          NonKeyedParameters.Add(arg);
          continue;
        }
        int separator = key.IndexOfAny(new[] {':', '='});
        myKeys[separator < 0 ? key : key.Substring(0, separator)] = separator < 0 ? null : key.Substring(separator + 1);
      }
    }

    public FileSystemPath CurrentDirectory { get; private set; }
    public IList<string> NonKeyedParameters { get; private set; }

    public bool IsKeyDefined(string key, bool caseSensitive)
    {
      foreach (var defined in myKeys.Keys)
        if (string.Equals(defined, key, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
          return true;
      return false;
    }

    public string TryGetKeyValue(string key)
    {
      foreach (var pair in myKeys)
        if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
          return pair.Value;
      return null;
    }
  }
}

namespace JetBrains.Application.CommandLine
{
  public static class CommandLineKeys
  {
    /// <summary>The key of a <c>/key</c> or <c>-key</c> argument, with its value; null for a positional one (a rooted path stays positional).</summary>
    public static string TryParseKey(string arg)
    {
      if (arg.StartsWith("-")) return arg.TrimStart('-');
      // "/key" as on Windows; on Unix a rooted path starts with '/' too, and holds another '/' before any value, or exists.
      var separator = arg.IndexOfAny(new[] {':', '='});
      if (arg.StartsWith("/") && arg.IndexOf('/', 1, (separator < 0 ? arg.Length : separator) - 1) < 0 && !System.IO.File.Exists(arg)) return arg.Substring(1);
      return null;
    }
  }
}

namespace JetBrains.Application.Env
{
  public interface IJetHost
  {
    JetEnvironment Environment { get; }
  }

  public class JetEnvironmentConfiguration
  {
    private JetEnvironmentConfiguration(string name) { Name = name; }
    public string Name { get; private set; }
    public static JetEnvironmentConfiguration CreateWithStandardConfigs(string name) { return new JetEnvironmentConfiguration(name); }
  }

  /// <summary>The running environment: its configuration, its composed components and the products it hosts.</summary>
  public class JetEnvironment
  {
    public JetEnvironment(Lifetime lifetime, JetEnvironmentConfiguration configuration, ComponentContainer container)
    {
      Configuration = configuration;
      Container = container;
      Products = new ProductCollection(container);
    }

    public JetEnvironmentConfiguration Configuration { get; private set; }
    public ComponentContainer Container { get; private set; }
    public bool HasDefaultProduct { get; set; }
    public ProductCollection Products { get; private set; }

    /// <summary>The products hosted; adding one makes its descriptor a component and builds the environment components.</summary>
    public class ProductCollection : List<IApplicationDescriptor>
    {
      private readonly ComponentContainer myContainer;

      internal ProductCollection(ComponentContainer container) { myContainer = container; }

      public void Add(Lifetime lifetime, IApplicationDescriptor descriptor)
      {
        Add(descriptor);
        lifetime.AddAction(() => Remove(descriptor));
        myContainer.Register(descriptor);
        myContainer.ComposeEnvironment();
      }
    }
  }
}

namespace JetBrains.Application.Env.RunsProducts
{
  /// <summary>The program configurations the running product belongs to.</summary>
  [ShellComponent]
  public class ProductConfigurations
  {
  }
}

namespace JetBrains.Application.Environment
{
  public enum SingleInstanceStandaloneProductBehaviorFlags { DefaultDoNothing }

  public interface IStandaloneApplicationTrait
  {
    JetBrains.UI.RichText.RichText CommandLineHelpText { get; }
    SingleInstanceStandaloneProductBehaviorFlags SingleInstanceBehavior { get; }
    string MainMenuActionID { get; }
    string MainToolbarActionID { get; }
  }
}

namespace JetBrains.ComponentModel
{
  /// <summary>The shell's one-time initialisation, which a subclass allows or not, and what a failed check does.</summary>
  public abstract class OneTimeInitializationManager
  {
    protected abstract bool IsOneTimeInitAllowed { get; }
    protected abstract void OnCheckFailed(Exception ex);
  }
}
