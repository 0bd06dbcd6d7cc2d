// Stand-in for the outside library JetBrains.Util.CommandLineMapper (its attributes): the attributes that
// describe options, commands, groups and help; and ExecutableOption of JetBrains.Profiler.Attributes. The parser and help writer that read them are in
// CommandLineMapper.cs beside this file.
using System;
using System.Globalization;
using System.IO;
using JetBrains.Util.CommandLineMapper;

namespace JetBrains.Util.CommandLineMapper.Attributes
{
  /// <summary>An option mapped to a field: keyed (--key=value) or positional.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public abstract class OptionAttribute : Attribute
  {
    protected OptionAttribute(string key) { Key = key; }
    protected OptionAttribute(int position, string symbolicValue) { Position = position; SymbolicValue = symbolicValue; }

    public string Key { get; }
    public int Position { get; } = -1;
    public string SymbolicValue { get; set; }
    public string HelpText { get; set; }
    public bool IsRequired { get; set; }
    public string Alias { get; set; }
    public object DefaultValue { get; set; }
    public string EmptyValue { get; set; }
    public virtual bool IsFlag => false;

    /// <summary>Parses a value given on the command line; throws FormatException with the reason.</summary>
    public abstract object Parse(string value, Type fieldType);
    public virtual string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    public virtual string ValueHint(Type fieldType) => SymbolicValue ?? "<value>";
  }

  public sealed class BoolOptionAttribute : OptionAttribute
  {
    public BoolOptionAttribute(string key) : base(key) { }
    public override bool IsFlag => true;
    public override object Parse(string value, Type fieldType)
    {
      if (value == null) return true;
      if (bool.TryParse(value, out var b)) return b;
      throw new FormatException("expected true or false");
    }
  }

  public sealed class StringOptionAttribute : OptionAttribute
  {
    public StringOptionAttribute(string key) : base(key) { }
    public StringOptionAttribute(int position, string symbolicValue) : base(position, symbolicValue) { }
    public override object Parse(string value, Type fieldType) => value;
  }

  public sealed class IntOptionAttribute : OptionAttribute
  {
    public IntOptionAttribute(string key) : base(key) { }
    public IntOptionAttribute(int position, string symbolicValue) : base(position, symbolicValue) { }
    public override object Parse(string value, Type fieldType)
    {
      if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
      throw new FormatException("expected an integer");
    }
    public override string ValueHint(Type fieldType) => SymbolicValue ?? "<number>";
  }

  public sealed class EnumOptionAttribute : OptionAttribute
  {
    public EnumOptionAttribute(string key, Type enumType) : base(key) { EnumType = enumType; }
    public Type EnumType { get; }
    public override object Parse(string value, Type fieldType)
    {
      foreach (var v in Enum.GetValues(EnumType))
        if (CommandLineMapperUtil.IsAvailable(EnumType.GetField(v.ToString())) &&
            string.Equals(Format(v), value, StringComparison.OrdinalIgnoreCase))
          return v;
      throw new FormatException("expected one of " + ValueHint(fieldType));
    }
    public override string Format(object value) => CommandLineMapperUtil.EnumName(EnumType, value);
    public override string ValueHint(Type fieldType) => SymbolicValue ?? "<" + string.Join("|", CommandLineMapperUtil.EnumNames(EnumType)) + ">";
  }

  public sealed class TimeSpanOptionAttribute : OptionAttribute
  {
    public TimeSpanOptionAttribute(string key) : base(key) { }
    public override object Parse(string value, Type fieldType) => CommandLineMapperUtil.ParseTimeSpan(value);
    public override string Format(object value) => CommandLineMapperUtil.FormatTimeSpan((TimeSpan) value);
    public override string ValueHint(Type fieldType) => SymbolicValue ?? "<time>";
  }

  /// <summary>A path option; relative paths are taken from the current directory.</summary>
  public class FileOptionAttribute : OptionAttribute
  {
    public FileOptionAttribute(string key) : base(key) { }
    public FileOptionAttribute(int position, string symbolicValue) : base(position, symbolicValue) { }
    public bool MustExist { get; set; }
    protected virtual bool Exists(FileSystemPath path) => path.ExistsFile;
    protected virtual string Kind => "file";
    public override object Parse(string value, Type fieldType)
    {
      if (string.IsNullOrEmpty(value)) throw new FormatException("expected a path");
      var path = FileSystemPath.Parse(Path.GetFullPath(value));
      if (MustExist && !Exists(path)) throw new FormatException("the " + Kind + " " + path.FullPath + " does not exist");
      return path;
    }
    public override string Format(object value) => CommandLineUtil.QuoteIfNeeded(((FileSystemPath) value).FullPath);
    public override string ValueHint(Type fieldType) => SymbolicValue ?? "<path>";
  }

  public sealed class DirectoryOptionAttribute : FileOptionAttribute
  {
    public DirectoryOptionAttribute(string key) : base(key) { }
    protected override bool Exists(FileSystemPath path) => path.ExistsDirectory;
    protected override string Kind => "directory";
  }

  /// <summary>The arguments left after the positional options, joined into one string.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class NonKeyedTailAttribute : Attribute
  {
    public NonKeyedTailAttribute(int position) { Position = position; }
    public int Position { get; }
    public string HelpText { get; set; }
  }

  /// <summary>A field whose object holds more options, parsed with the owner's.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SubOptionsAttribute : Attribute { }

  /// <summary>Options shown only by the help topic of this name.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AdvancedOptionsAttribute : Attribute
  {
    public AdvancedOptionsAttribute(string topic) { Topic = topic; }
    public string Topic { get; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
  public sealed class OptionOrderAttribute : Attribute
  {
    public OptionOrderAttribute(int order) { Order = order; }
    public int Order { get; }
  }

  /// <summary>A default shown in help where the filter type (null: anywhere else) holds.</summary>
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public sealed class OptionDefaultValueAttribute : Attribute
  {
    public OptionDefaultValueAttribute(object value, Type filterType) { Value = value; FilterType = filterType; }
    public object Value { get; }
    public Type FilterType { get; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CommandDefinitionAttribute : Attribute
  {
    public CommandDefinitionAttribute(string name) { Name = name; }
    public string Name { get; }
    public string HelpText { get; set; }
  }

  /// <summary>The command named by the first argument fills this field.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class CommandGroupAttribute : Attribute
  {
    public CommandGroupAttribute(params Type[] commands) { Commands = commands; }
    public Type[] Commands { get; }
  }

  /// <summary>A keyed choice (--key=Name) among the types, each with an ExplicitGroupDefinition.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class ExplicitGroupAttribute : Attribute
  {
    public ExplicitGroupAttribute(string symbolicValue, string key, params Type[] types) { SymbolicValue = symbolicValue; Key = key; Types = types; }
    public string SymbolicValue { get; }
    public string Key { get; }
    public Type[] Types { get; }
    public string HelpText { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExplicitGroupDefinitionAttribute : Attribute
  {
    public ExplicitGroupDefinitionAttribute(string key, string name) { Key = key; Name = name; }
    public string Key { get; }
    public string Name { get; }
    public bool IsDefault { get; set; }
  }

  /// <summary>A choice among the types made by which of them the arguments fit.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class ImplicitGroupAttribute : Attribute
  {
    public ImplicitGroupAttribute(string name, params Type[] types) { Name = name; Types = types; }
    public string Name { get; }
    public Type[] Types { get; }
    public bool IsRequired { get; set; } = true;
    public string HelpText { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ImplicitGroupDefinitionAttribute : Attribute
  {
    public ImplicitGroupDefinitionAttribute(string name) { Name = name; }
    public string Name { get; }
    public string HelpText { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AppNameAttribute : Attribute
  {
    public AppNameAttribute(string name, string windowsName = null) { Name = name; WindowsName = windowsName; }
    public string Name { get; }
    public string WindowsName { get; }
  }

  /// <summary>The app takes "help [command|topic]".</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SupportsHelpCommandAttribute : Attribute { }

  /// <summary>The app and its commands take --help, -h and -?.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SupportsHelpKeysAttribute : Attribute { }

  /// <summary>Filters an option, command, enum value or example by platform.</summary>
  [AttributeUsage(AttributeTargets.All)]
  public abstract class OptionFilterAttribute : Attribute, IOptionFilter
  {
    public abstract bool IsAvailable();
  }

  public sealed class WindowsOptionFilterAttribute : OptionFilterAttribute
  {
    public override bool IsAvailable() => PlatformUtil.IsRunningUnderWindows;
  }

  public sealed class NixOptionFilterAttribute : OptionFilterAttribute
  {
    public override bool IsAvailable() => !PlatformUtil.IsRunningUnderWindows;
  }

  public sealed class UnavailableOptionFilterAttribute : OptionFilterAttribute
  {
    public override bool IsAvailable() => false;
  }
}

namespace JetBrains.Profiler.Attributes
{
  using JetBrains.Util;
  using JetBrains.Util.CommandLineMapper.Attributes;

  /// <summary>An executable: a path, or a bare name found on PATH.</summary>
  public sealed class ExecutableOptionAttribute : FileOptionAttribute
  {
    public ExecutableOptionAttribute(int position, string symbolicValue) : base(position, symbolicValue) { }
    public override object Parse(string value, Type fieldType)
    {
      if (!string.IsNullOrEmpty(value) && value.IndexOfAny(new[] {'/', '\\'}) < 0 && !File.Exists(value))
        foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
          if (dir.Length > 0 && File.Exists(Path.Combine(dir, value)))
            return FileSystemPath.Parse(Path.Combine(dir, value));
      return base.Parse(value, fieldType);
    }
    public override string Format(object value) => CommandLineUtil.QuoteIfNeeded(((FileSystemPath) value).FullPath);
  }

}

namespace JetBrains.Util.CommandLineMapper
{
  using JetBrains.Util.CommandLineMapper.Attributes;

  public interface IOptionFilter
  {
    bool IsAvailable();
  }

  public sealed class WindowsOptionFilter : IOptionFilter
  {
    public bool IsAvailable() => new WindowsOptionFilterAttribute().IsAvailable();
  }

  public sealed class NixOptionFilter : IOptionFilter
  {
    public bool IsAvailable() => new NixOptionFilterAttribute().IsAvailable();
  }

  /// <summary>A static method returning IEnumerable&lt;UsageExample&gt;.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class UsageExamplesAttribute : Attribute { }

  /// <summary>A static method (FormattedTextBuilder) writing text after the help.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class HelpEpilogAttribute : Attribute { }

  /// <summary>A static method (FormattedTextBuilder, IOptionFormatter, int, int) writing a help topic.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class HelpTopicAttribute : Attribute
  {
    public HelpTopicAttribute(string topic) { Topic = topic; }
    public string Topic { get; }
  }

  /// <summary>Marks a constructor meant for the mapper only.</summary>
  [AttributeUsage(AttributeTargets.Constructor)]
  public sealed class ProhibitExternalUsageAttribute : Attribute { }

  public sealed class UsageExample
  {
    public UsageExample(object sample, string description, IOptionFilter filter = null)
    {
      Sample = sample;
      Description = description;
      Filter = filter;
    }

    public object Sample { get; }
    public string Description { get; }
    public IOptionFilter Filter { get; }
  }
}

namespace JetBrains.Util.CommandLineMapper.CLI
{
  /// <summary>The exit codes of a command-line tool.</summary>
  public static class ExitCode
  {
    public const int Success = 0;
    public const int Failure = -1;
  }
}
