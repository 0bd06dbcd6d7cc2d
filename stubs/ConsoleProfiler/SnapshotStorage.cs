// Stand-in for the outside snapshot storage JetBrains.Profiler.Snapshot.Storage, the part the console profiler
// calls: writing a snapshot file and moving it with its companion files. The file is plain text (see README):
//   1179669572 <version>
//   [environment]   key=value lines
//   [functions]     <index> <name> lines
//   [calltree]      <function> <parent function or -> <time in ms> lines, parents first
using System.Collections.Generic;
using System.IO;
using System.Text;
using JetBrains.Application.Progress;
using JetBrains.Util;

namespace JetBrains.Profiler.Snapshot.Storage
{
  /// <summary>What a core observed of one process.</summary>
  public sealed class SnapshotData
  {
    public sealed class Thread
    {
      public Thread(int id, long milliseconds) { Id = id; Milliseconds = milliseconds; }
      public int Id { get; }
      public long Milliseconds { get; }
    }

    public int ProcessId;
    public string Executable;
    public string ProfilingType;
    public long CollectedMilliseconds;
    public int? ExitCode;
    public List<Thread> Threads = new List<Thread>();
  }

  public static class SnapshotWriter
  {
    public const uint Magic = 1179669572u;
    public const int Version = 2;

    /// <summary>The process is the root of the call tree, its threads its children, each with its processor time.</summary>
    public static void Write(FileSystemPath file, SnapshotData data)
    {
      var text = new StringBuilder();
      text.Append(Magic).Append(' ').Append(Version).Append('\n');
      text.Append("[environment]\n").Append("pid=").Append(data.ProcessId).Append('\n').Append("executable=").Append(data.Executable).Append('\n')
        .Append("profiling-type=").Append(data.ProfilingType).Append('\n').Append("collected-ms=").Append(data.CollectedMilliseconds).Append('\n');
      if (data.ExitCode != null) text.Append("exit-code=").Append(data.ExitCode).Append('\n');
      text.Append("[functions]\n").Append("0 Process ").Append(data.ProcessId).Append(' ').Append(Path.GetFileName(data.Executable)).Append('\n');
      for (var i = 0; i < data.Threads.Count; i++) text.Append(i + 1).Append(" Thread ").Append(data.Threads[i].Id).Append('\n');
      long total = 0;
      foreach (var t in data.Threads) total += t.Milliseconds;
      text.Append("[calltree]\n").Append("0 - ").Append(total).Append('\n');
      for (var i = 0; i < data.Threads.Count; i++) text.Append(i + 1).Append(" 0 ").Append(data.Threads[i].Milliseconds).Append('\n');
      File.WriteAllText(file.FullPath, text.ToString());
    }
  }

  public static class SnapshotUtil
  {
    /// <summary>Moves the index file and its companions (index.0000, index.0001, ...) to the new index name.</summary>
    public static void Move(IProgressIndicator progress, FileSystemPath indexFile, FileSystemPath target)
    {
      if (target.ExistsFile) target.DeleteFile();
      File.Move(indexFile.FullPath, target.FullPath);
      for (var i = 0; File.Exists(indexFile.FullPath + "." + i.ToString("D4")); i++)
        File.Move(indexFile.FullPath + "." + i.ToString("D4"), target.FullPath + "." + i.ToString("D4"));
    }
  }
}
