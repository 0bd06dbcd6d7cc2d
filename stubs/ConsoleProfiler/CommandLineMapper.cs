// Stand-in for the outside library JetBrains.Util.CommandLineMapper: parses a command line into the option
// classes by their attributes (CommandLineMapperAttributes.cs), writes their help, and formats option names.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.Util.CommandLineMapper
{
  /// <summary>
  /// Parses a command line into an object tree chosen by field attributes, and writes help and
  /// sample command lines from the same attributes. Parse answers help requests first, then Search
  /// runs a Parser; an implicit group with no recorded choice throws NeedChoice, and Search retries
  /// each alternative, keeping the first success or else the result that consumed most arguments.
  /// Parser.Activate creates sub-option, command and group objects and gathers their options as
  /// slots; Run fills keyed options, then positionals by Position, then reports missing required
  /// ones and applies defaults. WriteHelp expands ${...} placeholders, and FormatCommandLine omits
  /// option values equal to a fresh object's or the default.
  /// </summary>
  public static class CommandLineMapperUtil
  {
    internal const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static bool IsAvailable(MemberInfo member) =>
      member == null || member.GetCustomAttributes(typeof(OptionFilterAttribute), true).Cast<OptionFilterAttribute>().All(f => f.IsAvailable());

    public static string EnumName(Type enumType, object value)
    {
      var field = enumType.GetField(Enum.GetName(enumType, value) ?? value.ToString());
      return field?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
    }

    public static IEnumerable<string> EnumNames(Type enumType) =>
      Enum.GetValues(enumType).Cast<object>().Where(v => IsAvailable(enumType.GetField(v.ToString()))).Select(v => EnumName(enumType, v));

    /// <summary>"1h30m", "90s", "500ms" or a TimeSpan such as "00:01:30".</summary>
    public static TimeSpan ParseTimeSpan(string value)
    {
      var m = Regex.Match(value ?? "", @"^(?:(\d+)h)?(?:(\d+)m(?!s))?(?:(\d+)s)?(?:(\d+)ms)?$");
      if (m.Success && value.Length > 0)
        return new TimeSpan(0, N(m, 1), N(m, 2), N(m, 3), N(m, 4));
      if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var span)) return span;
      throw new FormatException("expected a time such as 1h30m, 90s or 500ms");
    }

    private static int N(Match m, int group) => m.Groups[group].Success ? int.Parse(m.Groups[group].Value) : 0;

    public static string FormatTimeSpan(TimeSpan span)
    {
      var s = (span.Days * 24 + span.Hours > 0 ? (span.Days * 24 + span.Hours) + "h" : "") + (span.Minutes > 0 ? span.Minutes + "m" : "") +
              (span.Seconds > 0 ? span.Seconds + "s" : "") + (span.Milliseconds > 0 ? span.Milliseconds + "ms" : "");
      return s.Length == 0 ? "0s" : s;
    }

    internal static IEnumerable<FieldInfo> Fields(Type type)
    {
      var chain = new List<Type>();
      for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
      return chain.SelectMany(t => t.GetFields(Instance));
    }

    internal static int Order(FieldInfo f) => f.GetCustomAttribute<OptionOrderAttribute>()?.Order ?? 0;

    internal static object New(Type type) => Activator.CreateInstance(type, true);
  }

  public interface IOptionFormatter
  {
    string TryFormatName<TOwner, TValue>(Expression<Func<TOwner, TValue>> field);
    string FormatNameAndValue<TOwner, TValue>(Expression<Func<TOwner, TValue>> field, TValue value);
  }

  /// <summary>Writes option names as the parser reads them: --key and --key=value.</summary>
  public sealed class OptionFormatter : IOptionFormatter
  {
    public const string KeyPrefix = "--";

    public string TryFormatName<TOwner, TValue>(Expression<Func<TOwner, TValue>> field) =>
      Attr(field) is OptionAttribute a && a.Key != null ? KeyPrefix + a.Key : null;

    public string FormatNameAndValue<TOwner, TValue>(Expression<Func<TOwner, TValue>> field, TValue value)
    {
      var a = Attr(field);
      return KeyPrefix + a.Key + "=" + a.Format(value);
    }

    private static OptionAttribute Attr(LambdaExpression e) =>
      ((e.Body as MemberExpression)?.Member as FieldInfo)?.GetCustomAttribute<OptionAttribute>(true);
  }

  /// <summary>Text with indentation, columns and wrapping, for help.</summary>
  public sealed class FormattedTextBuilder
  {
    private readonly StringBuilder myText = new StringBuilder();
    private readonly Func<string, string> myExpand;
    private int myIndent;
    private int myColumn = -1;

    public FormattedTextBuilder(Func<string, string> expand = null) { myExpand = expand ?? (s => s); }

    private int LineLength => myText.Length - (myText.ToString().LastIndexOf('\n') + 1);
    private int Indent => myColumn >= 0 ? myColumn : myIndent * 2;

    public FormattedTextBuilder Text(string text)
    {
      var lines = (text ?? "").Split('\n');
      for (var i = 0; i < lines.Length; i++)
      {
        if (i > 0) NewLine();
        if (LineLength == 0) myText.Append(' ', Indent);
        myText.Append(lines[i]);
      }
      return this;
    }

    public FormattedTextBuilder LocalizedText(string text) => Text(myExpand(text));

    /// <summary>Text wrapped to the width, continuation lines at the current column.</summary>
    public FormattedTextBuilder LocalizedText(string text, int width)
    {
      var first = true;
      foreach (var paragraph in myExpand(text).Split('\n'))
      {
        if (!first) NewLine();
        first = false;
        var line = 0;
        foreach (var word in paragraph.Split(' '))
        {
          if (line > 0 && line + 1 + word.Length > width) { NewLine(); line = 0; }
          if (line > 0) { myText.Append(' '); line++; }
          Text(word);
          line += word.Length;
        }
      }
      return this;
    }

    public FormattedTextBuilder NewLine()
    {
      myText.Append('\n');
      return this;
    }

    public FormattedTextBuilder Break()
    {
      while (myText.Length > 0 && !myText.ToString().EndsWith("\n\n")) myText.Append('\n');
      return this;
    }

    public FormattedTextBuilder Space()
    {
      myText.Append(' ');
      return this;
    }

    /// <summary>Ends a heading: underlines the line.</summary>
    public FormattedTextBuilder Separator()
    {
      var length = LineLength - myIndent * 2;
      return NewLine().Text(new string('-', Math.Max(length, 1)));
    }

    public FormattedTextBuilder IncreaseIndent() { myIndent++; return this; }
    public FormattedTextBuilder DecreaseIndent() { myIndent = Math.Max(0, myIndent - 1); return this; }

    /// <summary>Moves to the column (past the indent); the text after it stays in that column until AlignEnd.</summary>
    public FormattedTextBuilder AlignTo(int column)
    {
      var target = column + 2;
      if (LineLength + 1 > target) { NewLine(); myText.Append(' ', target); }
      else myText.Append(' ', target - LineLength);
      myColumn = target;
      return this;
    }

    public FormattedTextBuilder AlignEnd() { myColumn = -1; return this; }

    public override string ToString() => Regex.Replace(myText.ToString(), " +\n", "\n").TrimEnd() + "\n";
  }

  /// <summary>What a command line asked for: options, help, or errors.</summary>
  public sealed class CommandLineParseResult
  {
    public object Options;
    public readonly List<string> Errors = new List<string>();
    public bool HelpRequested;
    public string HelpTopic;
    public int Consumed;
    public bool Success => Errors.Count == 0 && !HelpRequested;
  }

  /// <summary>Parses command lines into option classes and writes their help.</summary>
  public static class CommandLineMapper
  {
    public const int OptionColumnWidth = 34;
    public const int DescriptionColumnWidth = 64;
    private static readonly string[] ourHelpKeys = {"--help", "-h", "-?", "/?", "--h"};

    public static string AppName(Type root)
    {
      var a = root.GetCustomAttribute<AppNameAttribute>();
      return a == null ? root.Name : PlatformUtil.IsRunningUnderWindows && a.WindowsName != null ? a.WindowsName : a.Name;
    }

    public static IEnumerable<string> CommandNames(Type root) => Commands(root).Select(CommandName);

    private static IEnumerable<Type> Commands(Type root) =>
      CommandLineMapperUtil.Fields(root).Select(f => f.GetCustomAttribute<CommandGroupAttribute>()).Where(c => c != null)
        .SelectMany(c => c.Commands).Where(CommandLineMapperUtil.IsAvailable);

    private static string CommandName(Type t) => t.GetCustomAttribute<CommandDefinitionAttribute>()?.Name;

    #region Parsing

    public static CommandLineParseResult Parse(Type root, string[] args)
    {
      var result = new CommandLineParseResult();
      var dash = Array.IndexOf(args, "--");
      var options = dash < 0 ? args : args.Take(dash).ToArray();
      if (root.IsDefined(typeof(SupportsHelpCommandAttribute)) && args.Length > 0 && args[0] == "help")
      {
        result.HelpRequested = true;
        result.HelpTopic = args.Length > 1 ? args[1] : null;
        return result;
      }
      if (root.IsDefined(typeof(SupportsHelpKeysAttribute)) && options.Any(a => ourHelpKeys.Contains(a)))
      {
        result.HelpRequested = true;
        result.HelpTopic = options.FirstOrDefault(a => Commands(root).Any(c => CommandName(c) == a));
        return result;
      }
      return Search(root, args, new Dictionary<string, int>());
    }

    private sealed class NeedChoice : Exception
    {
      public string Key;
      public int Count;
    }

    /// <summary>Tries the alternatives of each implicit group in turn; the first that fits wins.</summary>
    private static CommandLineParseResult Search(Type root, string[] args, Dictionary<string, int> choices)
    {
      try
      {
        return new Parser(args, choices).Run(root);
      }
      catch (NeedChoice need)
      {
        CommandLineParseResult best = null;
        for (var i = 0; i < need.Count; i++)
        {
          var r = Search(root, args, new Dictionary<string, int>(choices) {[need.Key] = i});
          if (r.Success) return r;
          if (best == null || r.Consumed > best.Consumed) best = r;
        }
        return best;
      }
    }

    private sealed class Slot
    {
      public object Owner;
      public FieldInfo Field;
      public OptionAttribute Option;
      public NonKeyedTailAttribute Tail;
      public ExplicitGroupAttribute Explicit;
      public bool IsSet;
      public int Position => Option?.Position ?? Tail?.Position ?? -1;
      public string Name => Option?.Key != null ? OptionFormatter.KeyPrefix + Option.Key : Option?.SymbolicValue ?? "<arguments>";
    }

    private sealed class Parser
    {
      private readonly List<string> myArgs;
      private readonly Dictionary<string, int> myChoices;
      private readonly List<Slot> mySlots = new List<Slot>();
      private readonly CommandLineParseResult myResult = new CommandLineParseResult();

      public Parser(string[] args, Dictionary<string, int> choices)
      {
        myArgs = args.ToList();
        myChoices = choices;
      }

      public CommandLineParseResult Run(Type root)
      {
        var options = myResult.Options = CommandLineMapperUtil.New(root);
        Activate(options);
        var positionals = new List<string>();
        var afterDash = false;
        for (var i = 0; i < myArgs.Count; i++)
        {
          var arg = myArgs[i];
          if (arg == "--" && !afterDash) { afterDash = true; continue; }
          if (afterDash || !IsKey(arg)) { positionals.Add(arg); continue; }
          var eq = arg.IndexOf('=');
          var key = (eq < 0 ? arg : arg.Substring(0, eq)).TrimStart('-', '/');
          var value = eq < 0 ? null : arg.Substring(eq + 1);
          var slot = mySlots.FirstOrDefault(s => s.Option?.Key != null && (s.Option.Key == key || s.Option.Alias == key)) ??
                     mySlots.FirstOrDefault(s => s.Explicit?.Key == key);
          if (slot == null) { myResult.Errors.Add("Unknown option: " + arg); continue; }
          if (value == null && slot.Option?.EmptyValue == null && slot.Option?.IsFlag != true && i + 1 < myArgs.Count) value = myArgs[++i];
          myResult.Consumed++;
          if (slot.Explicit == null) Set(slot, value ?? slot.Option.EmptyValue);
        }
        var ordered = mySlots.Where(s => s.Position >= 0).OrderBy(s => s.Position).ToList();
        var p = 0;
        foreach (var slot in ordered)
        {
          if (p >= positionals.Count) break;
          if (slot.Tail != null)
          {
            slot.Field.SetValue(slot.Owner, string.Join(" ", positionals.Skip(p).Select(CommandLineUtil.QuoteIfNeeded)));
            slot.IsSet = true;
            p = positionals.Count;
          }
          else Set(slot, positionals[p++]);
          myResult.Consumed++;
        }
        foreach (var extra in positionals.Skip(p)) myResult.Errors.Add("Unexpected argument: " + extra);
        foreach (var slot in mySlots.Where(s => !s.IsSet && s.Option != null))
          if (slot.Option.IsRequired) myResult.Errors.Add("Missing required option: " + slot.Name);
          else if (slot.Option.DefaultValue != null)
            slot.Field.SetValue(slot.Owner, slot.Option.DefaultValue is string s ? slot.Option.Parse(s, slot.Field.FieldType) : slot.Option.DefaultValue);
        return myResult;
      }

      private static bool IsKey(string arg) =>
        arg.Length > 1 && (arg[0] == '-' || arg[0] == '/' && PlatformUtil.IsRunningUnderWindows && arg.IndexOf('/', 1) < 0) && !char.IsDigit(arg[1]);

      private void Set(Slot slot, string value)
      {
        try
        {
          slot.Field.SetValue(slot.Owner, slot.Option.Parse(value, slot.Field.FieldType));
          slot.IsSet = true;
        }
        catch (FormatException e)
        {
          myResult.Errors.Add("Invalid value of " + slot.Name + " '" + value + "': " + e.Message);
        }
      }

      /// <summary>Collects the options of the object and builds the objects its groups choose.</summary>
      private void Activate(object owner)
      {
        foreach (var field in CommandLineMapperUtil.Fields(owner.GetType()))
        {
          if (!CommandLineMapperUtil.IsAvailable(field)) continue;
          var option = field.GetCustomAttribute<OptionAttribute>();
          var tail = field.GetCustomAttribute<NonKeyedTailAttribute>();
          if (option != null || tail != null)
            mySlots.Add(new Slot {Owner = owner, Field = field, Option = option, Tail = tail});
          if (field.IsDefined(typeof(SubOptionsAttribute)))
          {
            var sub = field.GetValue(owner) ?? CommandLineMapperUtil.New(field.FieldType);
            field.SetValue(owner, sub);
            Activate(sub);
          }
          if (field.GetCustomAttribute<CommandGroupAttribute>() is CommandGroupAttribute commands)
          {
            var index = myArgs.FindIndex(a => commands.Commands.Any(c => CommandLineMapperUtil.IsAvailable(c) && CommandName(c) == a));
            if (index < 0)
            {
              myResult.Errors.Add("Missing command: one of " + string.Join(", ", commands.Commands.Where(CommandLineMapperUtil.IsAvailable).Select(CommandName)));
              continue;
            }
            var command = CommandLineMapperUtil.New(commands.Commands.First(c => CommandName(c) == myArgs[index]));
            myArgs.RemoveAt(index);
            field.SetValue(owner, command);
            Activate(command);
          }
          if (field.GetCustomAttribute<ExplicitGroupAttribute>() is ExplicitGroupAttribute group)
          {
            mySlots.Add(new Slot {Owner = owner, Field = field, Explicit = group});
            var types = group.Types.Where(CommandLineMapperUtil.IsAvailable).ToList();
            var name = ExplicitValue(group.Key);
            var chosen = name == null
              ? types.FirstOrDefault(t => t.GetCustomAttribute<ExplicitGroupDefinitionAttribute>().IsDefault)
              : types.FirstOrDefault(t => string.Equals(t.GetCustomAttribute<ExplicitGroupDefinitionAttribute>().Name, name, StringComparison.OrdinalIgnoreCase));
            if (chosen == null)
            {
              if (name != null) myResult.Errors.Add("Invalid value of --" + group.Key + " '" + name + "': expected one of " + string.Join("|", types.Select(t => t.GetCustomAttribute<ExplicitGroupDefinitionAttribute>().Name)));
              continue;
            }
            var value = CommandLineMapperUtil.New(chosen);
            field.SetValue(owner, value);
            Activate(value);
          }
          if (field.GetCustomAttribute<ImplicitGroupAttribute>() is ImplicitGroupAttribute implicitGroup)
          {
            var key = field.DeclaringType.FullName + "." + field.Name;
            if (!myChoices.TryGetValue(key, out var choice))
              throw new NeedChoice {Key = key, Count = implicitGroup.Types.Length + (implicitGroup.IsRequired ? 0 : 1)};
            if (choice >= implicitGroup.Types.Length) continue;
            var value = CommandLineMapperUtil.New(implicitGroup.Types[choice]);
            field.SetValue(owner, value);
            Activate(value);
          }
        }
      }

      private string ExplicitValue(string key)
      {
        for (var i = 0; i < myArgs.Count && myArgs[i] != "--"; i++)
        {
          var arg = myArgs[i];
          if (arg.TrimStart('-') == key && IsKey(arg)) return i + 1 < myArgs.Count ? myArgs[i + 1] : "";
          if (IsKey(arg) && arg.TrimStart('-').StartsWith(key + "=")) return arg.Substring(arg.IndexOf('=') + 1);
        }
        return null;
      }
    }

    #endregion

    #region Help

    private static Func<string, string> Expander(Type root, string key = null, string defaultValue = null) => text =>
    {
      var sb = new StringBuilder(text);
      sb.Replace("${AppName}", AppName(root)).Replace("${Help}", "help").Replace("${--}", OptionFormatter.KeyPrefix).Replace("${=}", "=")
        .Replace("${ExitCode.Success}", CLI.ExitCode.Success.ToString()).Replace("${ExitCode.Failure}", CLI.ExitCode.Failure.ToString());
      if (key != null) sb.Replace("${FormattedKey}", OptionFormatter.KeyPrefix + key).Replace("${Key}", key);
      if (defaultValue != null) sb.Replace("${DefaultValue}", defaultValue);
      return sb.ToString();
    };

    /// <summary>Help of the app (topic null), of a command, of a help topic or of an advanced options group.</summary>
    public static string WriteHelp(Type root, string topic)
    {
      var app = AppName(root);
      var text = new FormattedTextBuilder(Expander(root));
      var command = Commands(root).FirstOrDefault(c => CommandName(c) == topic);
      if (topic != null && command == null)
      {
        foreach (var type in Related(root))
        foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
          if (method.GetCustomAttribute<HelpTopicAttribute>()?.Topic == topic)
          {
            method.Invoke(null, new object[] {text, new OptionFormatter(), OptionColumnWidth, DescriptionColumnWidth});
            return text.ToString();
          }
        var advanced = Related(root).Where(t => t.GetCustomAttribute<AdvancedOptionsAttribute>()?.Topic == topic).ToList();
        if (advanced.Count == 0) return null;
        text.Text("Options (" + topic + "):").NewLine();
        foreach (var t in advanced) WriteOptions(root, text, t, true);
        return text.ToString();
      }
      if (command != null)
      {
        var positionals = CommandLineMapperUtil.Fields(command).Where(f => f.IsDefined(typeof(OptionAttribute)) || f.IsDefined(typeof(NonKeyedTailAttribute)))
          .Where(f => (f.GetCustomAttribute<OptionAttribute>()?.Position ?? 0) >= 0 && f.GetCustomAttribute<OptionAttribute>()?.Key == null);
        text.Text("Usage: " + app + " " + topic + " [options]" + string.Concat(positionals.Select(f =>
          f.IsDefined(typeof(NonKeyedTailAttribute)) ? " [<arguments>]" : " " + (f.GetCustomAttribute<OptionAttribute>().IsRequired ? "" : "[") + f.GetCustomAttribute<OptionAttribute>().SymbolicValue + (f.GetCustomAttribute<OptionAttribute>().IsRequired ? "" : "]")))).NewLine();
        text.LocalizedText(command.GetCustomAttribute<CommandDefinitionAttribute>().HelpText).Break().Text("Options:").NewLine();
        WriteOptions(root, text, command, false);
        WriteExamples(root, text, command);
      }
      else
      {
        var groups = CommandLineMapperUtil.Fields(root).Select(f => f.GetCustomAttribute<ImplicitGroupAttribute>()?.Name).Where(n => n != null);
        text.Text("Usage: " + app + (Commands(root).Any() ? " <command>" : string.Concat(groups.Select(g => " " + g))) + " [options]").NewLine();
        if (root.IsDefined(typeof(SupportsHelpCommandAttribute))) text.Text("       " + app + " help [<command>|<topic>]").NewLine();
        var group = root.GetCustomAttribute<ImplicitGroupDefinitionAttribute>();
        if (group?.HelpText != null) text.LocalizedText(group.HelpText).NewLine();
        if (Commands(root).Any())
        {
          text.Break().Text("Commands:").NewLine().IncreaseIndent();
          foreach (var c in Commands(root))
            text.Text(CommandName(c)).AlignTo(OptionColumnWidth).LocalizedText(c.GetCustomAttribute<CommandDefinitionAttribute>().HelpText, DescriptionColumnWidth).AlignEnd().NewLine();
          text.DecreaseIndent().Break().Text("To see a command's options, use: " + app + " help <command>").NewLine();
        }
        var topics = Related(root).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
          .Select(m => m.GetCustomAttribute<HelpTopicAttribute>()?.Topic)
          .Concat(Related(root).Select(t => t.GetCustomAttribute<AdvancedOptionsAttribute>()?.Topic)).Where(t => t != null).Distinct().ToList();
        if (topics.Count > 0) text.Text("Help topics: " + string.Join(", ", topics) + " (" + app + " help <topic>)").NewLine();
        if (!Commands(root).Any())
        {
          text.Break().Text("Options:").NewLine();
          WriteOptions(root, text, root, false);
        }
        else WriteOptions(root, text, root, false);
        WriteExamples(root, text, root);
      }
      foreach (var method in root.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.IsDefined(typeof(HelpEpilogAttribute))))
      {
        text.Break();
        method.Invoke(null, new object[] {text});
      }
      return text.ToString();
    }

    /// <summary>The root and every type its fields lead to.</summary>
    private static IEnumerable<Type> Related(Type root)
    {
      var seen = new List<Type>();
      var queue = new Queue<Type>(new[] {root});
      while (queue.Count > 0)
      {
        var t = queue.Dequeue();
        if (t == null || seen.Contains(t)) continue;
        seen.Add(t);
        foreach (var f in CommandLineMapperUtil.Fields(t))
        {
          if (f.IsDefined(typeof(SubOptionsAttribute))) queue.Enqueue(f.FieldType);
          foreach (var types in new[] {f.GetCustomAttribute<CommandGroupAttribute>()?.Commands, f.GetCustomAttribute<ExplicitGroupAttribute>()?.Types, f.GetCustomAttribute<ImplicitGroupAttribute>()?.Types})
            foreach (var type in types ?? new Type[0]) queue.Enqueue(type);
        }
      }
      return seen;
    }

    private static void WriteOptions(Type root, FormattedTextBuilder text, Type type, bool advanced, bool indent = true)
    {
      if (indent) text.IncreaseIndent();
      foreach (var f in CommandLineMapperUtil.Fields(type).Where(CommandLineMapperUtil.IsAvailable).OrderBy(CommandLineMapperUtil.Order))
      {
        if (f.IsDefined(typeof(SubOptionsAttribute)))
        {
          if (advanced || !f.FieldType.IsDefined(typeof(AdvancedOptionsAttribute))) WriteOptions(root, text, f.FieldType, advanced, false);
          continue;
        }
        var option = f.GetCustomAttribute<OptionAttribute>();
        var tail = f.GetCustomAttribute<NonKeyedTailAttribute>();
        var explicitGroup = f.GetCustomAttribute<ExplicitGroupAttribute>();
        var implicitGroup = f.GetCustomAttribute<ImplicitGroupAttribute>();
        if (option != null)
        {
          var enumDefault = f.GetCustomAttributes<OptionDefaultValueAttribute>()
            .FirstOrDefault(d => d.FilterType == null || ((OptionFilterAttribute) Activator.CreateInstance(d.FilterType)).IsAvailable());
          var shown = enumDefault != null ? option.Format(enumDefault.Value) : option.DefaultValue is object d1 ? option.Format(d1) : null;
          var name = option.Key == null ? option.SymbolicValue
            : OptionFormatter.KeyPrefix + option.Key + (option.IsFlag ? "" : (option.EmptyValue != null ? "[=" : "=") + option.ValueHint(f.FieldType) + (option.EmptyValue != null ? "]" : ""));
          if (option.Alias != null) name += ", " + OptionFormatter.KeyPrefix + option.Alias;
          var help = option.HelpText + (option.IsRequired ? " (required)" : "") + (shown != null && enumDefault == null ? "\nDefault: " + shown : "");
          text.Text(name).AlignTo(OptionColumnWidth);
          text.LocalizedText(Expander(root, option.Key, shown)(help), DescriptionColumnWidth).AlignEnd().NewLine();
        }
        else if (tail != null)
          text.Text("[<arguments>]").AlignTo(OptionColumnWidth).LocalizedText(tail.HelpText, DescriptionColumnWidth).AlignEnd().NewLine();
        else if (explicitGroup != null)
        {
          var types = explicitGroup.Types.Where(CommandLineMapperUtil.IsAvailable).ToList();
          text.Text(OptionFormatter.KeyPrefix + explicitGroup.Key + "=<" + string.Join("|", types.Select(t => t.GetCustomAttribute<ExplicitGroupDefinitionAttribute>().Name)) + ">")
            .AlignTo(OptionColumnWidth).LocalizedText(Expander(root, explicitGroup.Key)(explicitGroup.HelpText), DescriptionColumnWidth).AlignEnd().NewLine();
          text.IncreaseIndent();
          foreach (var t in types)
          {
            var definition = t.GetCustomAttribute<ExplicitGroupDefinitionAttribute>();
            text.Text(definition.Name + (definition.IsDefault ? " (default)" : "") + ":").NewLine();
            WriteOptions(root, text, t, advanced);
          }
          text.DecreaseIndent();
        }
        else if (implicitGroup != null)
        {
          text.Text(implicitGroup.IsRequired ? implicitGroup.Name : "[" + implicitGroup.Name + "]").AlignTo(OptionColumnWidth)
            .LocalizedText(implicitGroup.HelpText, DescriptionColumnWidth).AlignEnd().NewLine().IncreaseIndent();
          foreach (var t in implicitGroup.Types)
          {
            var definition = t.GetCustomAttribute<ImplicitGroupDefinitionAttribute>();
            if (definition != null)
              text.Text(definition.Name).AlignTo(OptionColumnWidth).LocalizedText(definition.HelpText, DescriptionColumnWidth).AlignEnd().NewLine();
            WriteOptions(root, text, t, advanced);
          }
          text.DecreaseIndent();
        }
      }
      if (indent) text.DecreaseIndent();
    }

    private static void WriteExamples(Type root, FormattedTextBuilder text, Type type)
    {
      var examples = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.IsDefined(typeof(UsageExamplesAttribute)))
        .SelectMany(m => (IEnumerable<UsageExample>) m.Invoke(null, null)).Where(e => e.Filter == null || e.Filter.IsAvailable()).ToList();
      if (examples.Count == 0) return;
      text.Break().Text("Examples:").NewLine().IncreaseIndent();
      foreach (var example in examples)
        text.LocalizedText(example.Description, OptionColumnWidth + DescriptionColumnWidth).NewLine().Text("  " + FormatCommandLine(root, example.Sample)).Break();
      text.DecreaseIndent();
    }

    /// <summary>Writes an options object back as the command line that gives it.</summary>
    public static string FormatCommandLine(Type root, object sample)
    {
      var parts = new List<string> {AppName(root)};
      var positionals = new List<(int, string, bool)>();
      if (!root.IsInstanceOfType(sample))
        parts.Add(CommandName(sample.GetType()));
      FormatObject(sample, parts, positionals);
      var tail = positionals.OrderBy(p => p.Item1).ToList();
      if (tail.Any(p => p.Item2.StartsWith("-"))) parts.Add("--");
      parts.AddRange(tail.Select(p => p.Item3 ? p.Item2 : CommandLineUtil.QuoteIfNeeded(p.Item2)));
      return string.Join(" ", parts);
    }

    private static void FormatObject(object value, List<string> parts, List<(int, string, bool)> positionals)
    {
      if (value == null) return;
      var fresh = CommandLineMapperUtil.New(value.GetType());
      foreach (var f in CommandLineMapperUtil.Fields(value.GetType()).Where(CommandLineMapperUtil.IsAvailable).OrderBy(CommandLineMapperUtil.Order))
      {
        var v = f.GetValue(value);
        if (f.GetCustomAttribute<CommandGroupAttribute>() != null)
        {
          parts.Add(CommandName(v.GetType()));
          FormatObject(v, parts, positionals);
        }
        else if (f.IsDefined(typeof(SubOptionsAttribute)) || f.IsDefined(typeof(ImplicitGroupAttribute)))
          FormatObject(v, parts, positionals);
        else if (f.GetCustomAttribute<ExplicitGroupAttribute>() is ExplicitGroupAttribute g && v != null)
        {
          var definition = v.GetType().GetCustomAttribute<ExplicitGroupDefinitionAttribute>();
          if (!definition.IsDefault) parts.Add(OptionFormatter.KeyPrefix + g.Key + "=" + definition.Name);
          FormatObject(v, parts, positionals);
        }
        else if (f.GetCustomAttribute<NonKeyedTailAttribute>() is NonKeyedTailAttribute t && v != null)
          positionals.Add((t.Position, (string) v, true));
        else if (f.GetCustomAttribute<OptionAttribute>() is OptionAttribute o && v != null && !Equals(v, f.GetValue(fresh)) &&
                 !Equals(v, o.DefaultValue is string s ? o.Parse(s, f.FieldType) : o.DefaultValue))
        {
          if (o.Key == null) positionals.Add((o.Position, o.Format(v), false));
          else if (o.IsFlag) parts.Add(OptionFormatter.KeyPrefix + o.Key);
          else parts.Add(OptionFormatter.KeyPrefix + o.Key + "=" + o.Format(v));
        }
      }
    }

    #endregion
  }
}
