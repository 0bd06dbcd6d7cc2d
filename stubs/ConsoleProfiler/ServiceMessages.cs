// Stand-in for the outside library JetBrains.CommandLine.Interop.ServiceMessages: service messages of the form
// <signature>["name", {key: value, ...}], written from and read into [ServiceMessage] classes whose properties
// carry [DataMember(Name = ...)]; and the --service-input option's value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.CommandLine.Interop.ServiceMessages
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ServiceMessageAttribute : Attribute
  {
    public ServiceMessageAttribute(string name) { Name = name; }
    public string Name { get; }
  }

  [DataContract]
  public abstract class AbstractServiceMessage { }

  public enum ServiceOutput { Auto, On, Off }

  /// <summary>Where service commands come from: nowhere, stdin, or a file.</summary>
  public sealed class ServiceInput
  {
    public static readonly ServiceInput Null = new ServiceInput(null);
    public static readonly ServiceInput Stdin = new ServiceInput(null);

    private ServiceInput(FileSystemPath file) { File = file; }
    public static ServiceInput FromFile(FileSystemPath file) => new ServiceInput(file);
    public FileSystemPath File { get; }
    public override string ToString() => this == Null ? "null" : this == Stdin ? "stdin" : File.FullPath;
  }

  public sealed class ServiceInputOptionAttribute : OptionAttribute
  {
    public ServiceInputOptionAttribute(string key) : base(key) { }
    public override object Parse(string value, Type fieldType) =>
      value == "null" ? ServiceInput.Null : value == "stdin" ? ServiceInput.Stdin : ServiceInput.FromFile(FileSystemPath.Parse(Path.GetFullPath(value)));
    public override string Format(object value) => CommandLineUtil.QuoteIfNeeded(value.ToString());
    public override string ValueHint(Type fieldType) => SymbolicValue ?? "<null|stdin|file-path>";
  }

  /// <summary>Writes messages and reads commands of the registered command types.</summary>
  public sealed class ServiceMessaging
  {
    private readonly Type[] myCommandTypes;

    public ServiceMessaging(string signature, Type[] commandTypes)
    {
      Signature = signature;
      myCommandTypes = commandTypes;
    }

    public string Signature { get; }

    private static IEnumerable<(PropertyInfo, DataMemberAttribute)> Members(Type type) =>
      type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Select(p => (p, p.GetCustomAttribute<DataMemberAttribute>())).Where(m => m.Item2 != null);

    public string Serialize(AbstractServiceMessage message)
    {
      var text = new StringBuilder(Signature).Append("[\"").Append(message.GetType().GetCustomAttribute<ServiceMessageAttribute>().Name).Append('"');
      var members = Members(message.GetType()).Select(m => (m.Item2.Name ?? m.Item1.Name, m.Item1.GetValue(message))).Where(m => m.Item2 != null).ToList();
      if (members.Count > 0)
        text.Append(", {").Append(string.Join(", ", members.Select(m => "\"" + m.Item1 + "\": " + Value(m.Item2)))).Append('}');
      return text.Append(']').ToString();
    }

    private static string Value(object value) =>
      value is string s ? "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : Convert.ToString(value, CultureInfo.InvariantCulture);

    /// <summary>The command a line holds; null where the line is no service message; FormatException where it is a bad one.</summary>
    public AbstractServiceMessage Parse(string line)
    {
      line = line?.Trim();
      if (line == null || !line.StartsWith(Signature)) return null;
      var m = Regex.Match(line.Substring(Signature.Length), @"^\[\s*""([^""]+)""\s*(?:,\s*\{(.*)\}\s*)?\]$");
      if (!m.Success) throw new FormatException("Malformed service message: " + line);
      var type = myCommandTypes.FirstOrDefault(t => t.GetCustomAttribute<ServiceMessageAttribute>()?.Name == m.Groups[1].Value);
      if (type == null) throw new FormatException("Unknown service message: " + m.Groups[1].Value);
      var command = (AbstractServiceMessage) Activator.CreateInstance(type, true);
      foreach (Match pair in Regex.Matches(m.Groups[2].Value, @"""?(\w+)""?\s*:\s*(""(?:[^""\\]|\\.)*""|[^,\s]+)"))
      {
        var member = Members(type).FirstOrDefault(x => (x.Item2.Name ?? x.Item1.Name) == pair.Groups[1].Value);
        if (member.Item1 == null) throw new FormatException("Unknown parameter of " + m.Groups[1].Value + ": " + pair.Groups[1].Value);
        var raw = pair.Groups[2].Value;
        var propertyType = Nullable.GetUnderlyingType(member.Item1.PropertyType) ?? member.Item1.PropertyType;
        member.Item1.DeclaringType.GetProperty(member.Item1.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(command, raw.StartsWith("\"") ? Regex.Unescape(raw.Substring(1, raw.Length - 2)) : Convert.ChangeType(raw, propertyType, CultureInfo.InvariantCulture));
      }
      return command;
    }
  }
}
