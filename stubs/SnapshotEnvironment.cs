// Stand-in for the snapshot storage's environment section (JetBrains.Profiler.Snapshot.Interface.Section.Environment):
// the [environment] lines of a snapshot file (README.md, "Snapshot files") as keys and values, and what the viewer reads
// from them: the run's identity and the configuration it ran.
using System;
using System.Collections.Generic;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Host.Configuration;

namespace JetBrains.Profiler.Snapshot.Interface.Section.Environment
{
  public sealed class SnapshotIdentity
  {
    public SnapshotIdentity(Guid sequenceGuid) { SequenceGuid = sequenceGuid; }
    /// <summary>The run the snapshot was taken in; empty where the file names none.</summary>
    public Guid SequenceGuid { get; private set; }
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
      get { string text; Guid guid; return new SnapshotIdentity(TryGetValue("SequenceGuid", out text) && Guid.TryParse(text, out guid) ? guid : Guid.Empty); }
    }

    /// <summary>The configuration the run started (its CommandLine, an executable quoted where it holds spaces, then its
    /// arguments), or null where the snapshot records none.</summary>
    public ProfileConfiguration GetConfiguration(IHostManager hostManager)
    {
      string commandLine, workingDirectory, profilingType;
      if (!TryGetValue("CommandLine", out commandLine) || commandLine.Length == 0) return null;
      var end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) : commandLine.IndexOf(' ');
      if (end < 0) end = commandLine.Length;
      TryGetValue("WorkingDirectory", out workingDirectory);
      TryGetValue("ProfilingType", out profilingType);
      return new ProfileConfiguration
      {
        Executable = commandLine.Substring(0, end).Trim('"'), Arguments = commandLine.Substring(Math.Min(end + 1, commandLine.Length)).Trim(),
        WorkingDirectory = workingDirectory, ProfilingType = profilingType ?? "Sampling"
      };
    }
  }
}
