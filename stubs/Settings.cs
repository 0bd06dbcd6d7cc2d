// Stand-in for the platform's settings (JetBrains.Application.Settings): settings classes whose entries carry
// their defaults, read and written as live properties; the values set are kept in a file of the user's
// application data, one "Class.Entry=value" a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.DataFlow;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Class)]
  public class SettingsKeyAttribute : Attribute
  {
    /// <summary>
    /// Both arguments are dropped in this stub, while the platform's attribute keeps the parent and
    /// the description as properties.
    /// </summary>
    public SettingsKeyAttribute(Type parent, string description) { }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class SettingsEntryAttribute : Attribute
  {
    /// <summary>
    /// The description is dropped in this stub, unlike the platform's attribute, which keeps it as
    /// a property.
    /// </summary>
    public SettingsEntryAttribute(object defaultValue, string description) { DefaultValue = defaultValue; }
    public object DefaultValue { get; private set; }
  }

  public enum ContextRange { ApplicationWide }

  public interface ISettingsStore
  {
    IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange range);
  }

  public interface IContextBoundSettingsStoreLive
  {
    IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry);
  }
}

namespace JetBrains.Application.Settings.Store.Implementation
{
  [ShellComponent]
  public class SettingsStore : ISettingsStore, IContextBoundSettingsStoreLive
  {
    public static string File = Path.Combine(new Env.Components.AnyProductSettingsLocation().Folder, "dotTrace", "Settings.txt");

    private readonly Dictionary<string, string> myValues = new Dictionary<string, string>();
    internal IEnumerable<KeyValuePair<string, string>> Values { get { return myValues; } }

    public SettingsStore()
    {
      if (!System.IO.File.Exists(File)) return;
      foreach (var line in System.IO.File.ReadAllLines(File).Where(l => l.Contains('=')))
        myValues[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
    }

    public IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange range) { return this; }

    public SettingsStore BindToContextTransient(ContextRange range) { return this; }

    /// <summary>Sets the entry's value (the index of an indexed entry is not used here).</summary>
    public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value, object index)
    {
      Lifetimes.Using(lifetime => { GetValueProperty(lifetime, entry).Value = value; });
    }

    public IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry)
    {
      var member = ((MemberExpression) entry.Body).Member;
      var key = typeof(TKey).Name + "." + member.Name;
      string stored;
      var value = myValues.TryGetValue(key, out stored)
        ? (typeof(TValue).IsEnum ? Enum.Parse(typeof(TValue), stored) : Convert.ChangeType(stored, typeof(TValue), CultureInfo.InvariantCulture))
        : member.GetCustomAttribute<SettingsEntryAttribute>().DefaultValue;
      var property = new Property<TValue>(key, (TValue) value);
      property.Change.Advise(lifetime, e =>
      {
        myValues[key] = Convert.ToString(e.New, CultureInfo.InvariantCulture);
        Directory.CreateDirectory(Path.GetDirectoryName(File));
        System.IO.File.WriteAllLines(File, myValues.Select(p => p.Key + "=" + p.Value));
      });
      return property;
    }
  }
}
