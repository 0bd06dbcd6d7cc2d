using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;

namespace JetBrains.dotTrace.SystemModulesOptionsManager
{
  [SettingsKey(typeof(Missing), "SystemModules")]
  public class SystemModulesSettings
  {
    /// <summary>The system modules, "category|module|1" (or 0 where disabled) separated by ';'; empty for those shipped
    /// with the viewer (resources/SystemModules.txt).</summary>
    [SettingsEntry("", "Modules")] public readonly string Modules;
  }

  /// <summary>The system modules, by category: a module name, or a prefix ending in '*'; each enabled or not. Kept in the
  /// settings; changes made between <see cref="StartTransaction"/> and <see cref="CommitTransaction"/> are saved together.</summary>
  [ShellComponent]
  public class SystemModulesOptionsManager
  {
    private const string cShippedCategory = "System";
    private readonly IProperty<string> mySetting;
    private readonly List<Entry> myModules;

    public SystemModulesOptionsManager(Lifetime lifetime, ISettingsStore settings)
    {
      mySetting = settings.BindToContextLive(lifetime, ContextRange.ApplicationWide).GetValueProperty(lifetime, (SystemModulesSettings s) => s.Modules);
      myModules = mySetting.Value.Length == 0 ? ReadShipped()
        : mySetting.Value.Split(';').Select(entry => entry.Split('|')).Select(e => new Entry {Category = e[0], Name = e[1], Enabled = e[2] == "1"}).ToList();
    }

    /// <summary>Raised when a transaction is committed.</summary>
    public event System.Action Changed;

    public bool IsSystemModule(string module) { return HasModule(module) && EnabledModule(module); }

    public bool HasModule(string module) { return Find(module) != null; }

    public bool EnabledModule(string module) { return Find(module).Enabled; }

    public string TryFindCategoryByName(string module)
    {
      var found = Find(module);
      return found == null ? null : found.Category;
    }

    public void StartTransaction() { }

    public void CommitTransaction()
    {
      mySetting.Value = string.Join(";", myModules.Select(m => m.Category + "|" + m.Name + "|" + (m.Enabled ? "1" : "0")));
      if (Changed != null) Changed();
    }

    public void AddModule(string category, string module)
    {
      myModules.Add(new Entry {Category = category, Name = module, Enabled = true});
    }

    /// <summary>Enables or disables the module; one that a prefix names gets an entry of its own.</summary>
    public void EnableModule(string module, bool enabled)
    {
      var found = Find(module);
      if (found.Name == module) found.Enabled = enabled;
      else myModules.Add(new Entry {Category = found.Category, Name = module, Enabled = enabled});
    }

    /// <summary>Removes the module's entry; where a prefix still names it, the module is disabled instead.</summary>
    public void RemoveModule(string module)
    {
      myModules.RemoveAll(m => m.Name == module);
      if (HasModule(module) && EnabledModule(module)) EnableModule(module, false);
    }

    private Entry Find(string module)
    {
      return myModules.FirstOrDefault(m => m.Name == module)
        ?? myModules.FirstOrDefault(m => m.Name.EndsWith("*") && module.StartsWith(m.Name.TrimEnd('*')));
    }

    private static List<Entry> ReadShipped()
    {
      using (var stream = typeof(SystemModulesOptionsManager).Assembly.GetManifestResourceStream("JetBrains.dotTrace.resources.SystemModules.txt"))
      using (var reader = new StreamReader(stream))
      {
        var modules = new List<Entry>();
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
          if (line.Trim().Length > 0) modules.Add(new Entry {Category = cShippedCategory, Name = line.Trim(), Enabled = true});
        return modules;
      }
    }

    private sealed class Entry
    {
      public string Category;
      public string Name;
      public bool Enabled;
    }
  }
}
