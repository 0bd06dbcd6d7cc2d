/*
 * Keeps a ';'-separated list of signature strings in an application-wide setting, bound live so
 * that writing the property stores the new value. Membership, adding and removing each split the
 * current value into its non-empty entries and compare whole strings with a signature's
 * ToString(). Adding appends at the end and skips a string already present, while removing drops
 * every equal entry. Availability is worked out once, in the constructor, from whether the
 * snapshot's environment yields a configuration for the host manager.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.Profiler.Host;

namespace JetBrains.dotTrace.SnapShotViews.Performance.LineByLineScheduling
{
  [SettingsKey(typeof(Missing), "LineByLineSchedule")]
  public class LineByLineScheduleSettings
  {
    [SettingsEntry("", "The methods and classes profiled line by line, ';' between them")] public readonly string Filter;
  }

  /// <summary>The line-by-line profiling filter: the methods and classes that the next line-by-line run profiles line by line,
  /// kept in the settings. It is offered where the snapshot's run can be profiled again.</summary>
  [SnapshotComponent]
  public class LineByLineScheduleManager
  {
    private readonly IProperty<string> myFilter;

    public LineByLineScheduleManager(Lifetime lifetime, PerformanceSnapshot snapshot, ISettingsStore settings, IHostManager hostManager)
    {
      myFilter = settings.BindToContextLive(lifetime, ContextRange.ApplicationWide).GetValueProperty(lifetime, (LineByLineScheduleSettings s) => s.Filter);
      // Set once here, so it does not follow later changes to the host's configurations.
      IsAvailable = snapshot.Environment.GetConfiguration(hostManager) != null;
    }

    public bool IsAvailable { get; private set; }

    /// <summary>
    /// Exact string equality against each stored entry; entries are not matched as wildcards.
    /// </summary>
    public bool IsInLineByLineFilter(FunctionSignature signature) { return Patterns.Contains(signature.ToString()); }

    public void AddMethod(FunctionSignature method) { Add(method); }
    public void AddClass(FunctionSignature @class) { Add(@class); }
    public void RemoveMethod(FunctionSignature method) { Remove(method); }
    public void RemoveClass(FunctionSignature @class) { Remove(@class); }

    /// <summary>
    /// A null setting counts as empty, and RemoveEmptyEntries drops blanks, so "A;;B;" yields {A,
    /// B}.
    /// </summary>
    private string[] Patterns { get { return (myFilter.Value ?? "").Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries); } }

    private void Add(FunctionSignature signature)
    {
      // With the filter at "A;B", adding C stores "A;B;C", while adding A again leaves the value
      // untouched.
      if (!IsInLineByLineFilter(signature)) myFilter.Value = string.Join(";", Patterns.Concat(new[] {signature.ToString()}));
    }

    private void Remove(FunctionSignature signature)
    {
      // The value is written back even when nothing matched, which also drops any empty entries
      // from the stored text.
      myFilter.Value = string.Join(";", Patterns.Where(pattern => pattern != signature.ToString()));
    }
  }
}
