// Stand-in for the outside snapshot storage JetBrains.Profiler.Snapshot.Storage, the part the console profiler
// calls: writing a snapshot file and moving it with its companion files. The file is the viewer's snapshot file
// (README.md, "Snapshot files"; read by stubs/SnapshotStorage.cs).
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
    /// <summary>The run, one for all its snapshots; the command line and working directory it started, where it started one.</summary>
    public System.Guid SequenceGuid;
    public string CommandLine;
    public string WorkingDirectory;
    public List<Thread> Threads = new List<Thread>();
  }

  public static class SnapshotWriter
  {
    /// <summary>One function, the process's executable; each thread a call tree in which it ran that much processor time.</summary>
    public static void Write(FileSystemPath file, SnapshotData data)
    {
      var text = new StringBuilder("DTPF 2\n");
      text.Append("[environment]\n").Append("pid=").Append(data.ProcessId).Append('\n').Append("executable=").Append(data.Executable).Append('\n')
        .Append("ProfilingType=").Append(data.ProfilingType).Append('\n').Append("collected-ms=").Append(data.CollectedMilliseconds).Append('\n');
      if (data.ExitCode != null) text.Append("exit-code=").Append(data.ExitCode).Append('\n');
      text.Append("SequenceGuid=").Append(data.SequenceGuid).Append('\n');
      if (data.CommandLine != null) text.Append("CommandLine=").Append(data.CommandLine).Append('\n');
      if (data.WorkingDirectory != null) text.Append("WorkingDirectory=").Append(data.WorkingDirectory).Append('\n');
      text.Append("[functions]\n1 ").Append(Path.GetFileName(data.Executable)).Append(" Process ").Append(data.ProcessId).Append(' ').Append(data.Executable).Append('\n');
      foreach (var thread in data.Threads)
        text.Append("[calltree Thread ").Append(thread.Id).Append("]\n1 ").Append(thread.Milliseconds).Append(" 1\n");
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
