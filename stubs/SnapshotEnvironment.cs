// Stand-in for the snapshot storage's environment section (JetBrains.Profiler.Snapshot.Interface.Section.Environment):
// the [environment] lines of a snapshot file (README.md, "Snapshot files") as keys and values, and what the viewer reads
// from them: the snapshot's, the run's and the profiled process's identity, the configuration it ran, the machine,
// runtime and profiler core it ran on, and why it was taken. A key the file does not hold reads as empty.
using System;
using System.Collections.Generic;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Host.Configuration;
using JetBrains.Util.Interop;

namespace JetBrains.Profiler.Snapshot.Interface.Section.Environment
{
  public sealed class CoreIdentity
  {
    public CoreIdentity(Guid processGuid) { ProcessGuid = processGuid; }
    public Guid ProcessGuid { get; private set; }
  }

  public sealed class SnapshotIdentity
  {
    public SnapshotIdentity(Guid snapshotGuid, Guid sequenceGuid, CoreIdentity coreIdentity)
    {
      SnapshotGuid = snapshotGuid;
      SequenceGuid = sequenceGuid;
      CoreIdentity = coreIdentity;
    }

    public Guid SnapshotGuid { get; private set; }
    /// <summary>The run the snapshot was taken in; empty where the file names none.</summary>
    public Guid SequenceGuid { get; private set; }
    public CoreIdentity CoreIdentity { get; private set; }
  }

  public class EnvironmentSection : Dictionary<string, string>
  {
    public EnvironmentSection(IEnumerable<string> lines)
    {
      foreach (var line in lines)
        if (line.Contains("=")) this[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
    }

    public SnapshotIdentity SnapshotIdentity
    {
      get { return new SnapshotIdentity(GetGuid("SnapshotGuid"), GetGuid("SequenceGuid"), new CoreIdentity(GetGuid("ProcessGuid"))); }
    }

    public ProcessorArchitecture ProcessorArchitecture { get { ProcessorArchitecture value; return Enum.TryParse(Get("ProcessorArchitecture"), true, out value) ? value : ProcessorArchitecture.Unknown; } }
    public string RuntimeName { get { return Get("Runtime"); } }
    public string OsName { get { return Get("OS"); } }
    public Version BuildVersion { get { Version value; return Version.TryParse(Get("CoreVersion"), out value) ? value : new Version(); } }
    public string Reason { get { return Get("Reason"); } }
    public string CommandLine { get { return Get("CommandLine"); } }

    /// <summary>The configuration the run started (its CommandLine, an executable quoted where it holds spaces, then its
    /// arguments), or null where the snapshot records none.</summary>
    public ProfileConfiguration GetConfiguration(IHostManager hostManager)
    {
      var commandLine = CommandLine;
      if (commandLine.Length == 0) return null;
      var end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) : commandLine.IndexOf(' ');
      if (end < 0) end = commandLine.Length;
      string workingDirectory, profilingType;
      TryGetValue("WorkingDirectory", out workingDirectory);
      TryGetValue("ProfilingType", out profilingType);
      return new ProfileConfiguration
      {
        Executable = commandLine.Substring(0, end).Trim('"'), Arguments = commandLine.Substring(Math.Min(end + 1, commandLine.Length)).Trim(),
        WorkingDirectory = workingDirectory, ProfilingType = profilingType ?? "Sampling"
      };
    }

    private string Get(string key) { string value; return TryGetValue(key, out value) ? value : ""; }
    private Guid GetGuid(string key) { Guid value; return Guid.TryParse(Get(key), out value) ? value : Guid.Empty; }
  }
}

namespace JetBrains.Util.Interop
{
  public enum ProcessorArchitecture { Unknown, X86, X64, Arm64 }

  public static class ProcessorArchitectureEx
  {
    public static string ToPresentableString(this ProcessorArchitecture architecture)
    {
      return architecture == ProcessorArchitecture.Unknown ? "" : architecture.ToString().ToLowerInvariant();
    }
  }
}
