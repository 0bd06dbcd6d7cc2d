// Stand-in for the profiler's snapshot storage (JetBrains.Profiler.Snapshot.*): the snapshot file, read and
// written as text. The format is documented in README.md ("Snapshot files").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Application.Progress;
using JetBrains.Profiler.Snapshot.Interface;
using JetBrains.Util;

namespace JetBrains.Profiler.Snapshot.Interface
{
  /// <summary>
  /// Reads and writes snapshot files as UTF-8 text. Write puts a "DTPF" line with the version, then
  /// each section's header and lines. Opening a file reads its first four bytes as the magic
  /// number, then splits the whole text into lines. ReadSections cuts the lines after the first
  /// into sections at each line starting with "[". It skips blank and "#" lines, and an appended
  /// "[]" flushes the last section. SnapshotReader checks the magic number and version before
  /// passing sections to its callback, and it stops once the callback returns false.
  /// </summary>
  public enum SectionType { SectionEnvironment, SectionFunctions, SectionCallTree }

  /// <summary>One section of a snapshot file: its header line <c>[name title]</c> and the lines up to the next header.</summary>
  public class SnapshotSection
  {
    private static readonly Dictionary<string, SectionType> ourNames = new Dictionary<string, SectionType>
    {
      {"environment", SectionType.SectionEnvironment}, {"functions", SectionType.SectionFunctions}, {"calltree", SectionType.SectionCallTree}
    };

    public SnapshotSection(SectionType type, string title, IList<string> lines)
    {
      Type = type;
      Title = title;
      Lines = lines;
    }

    public SectionType Type { get; private set; }
    public string Title { get; private set; }
    public IList<string> Lines { get; private set; }

    public string Header
    {
      get { return "[" + ourNames.First(pair => pair.Value == Type).Key + (string.IsNullOrEmpty(Title) ? "" : " " + Title) + "]"; }
    }

    internal static SnapshotSection Parse(string header, IList<string> lines)
    {
      var inner = header.Substring(1, header.Length - 2).Trim();
      var space = inner.IndexOf(' ');
      var name = space < 0 ? inner : inner.Substring(0, space);
      SectionType type;
      if (!ourNames.TryGetValue(name, out type)) throw new Storage.UnsupportedFormatException("Unknown section '" + name + "'");
      return new SnapshotSection(type, space < 0 ? "" : inner.Substring(space + 1).Trim(), lines);
    }
  }
}

namespace JetBrains.Profiler.Snapshot.Storage
{
  public class UnsupportedFormatException : Exception
  {
    public UnsupportedFormatException(string message) : base(message) { }
  }

  public class VersionMismatchException : Exception
  {
    public VersionMismatchException(string message) : base(message) { }
  }

  /// <summary>An open snapshot file: its version and its sections.</summary>
  public interface ISnapshotStorage : IDisposable
  {
    FileSystemPath IndexFile { get; }
    uint Magic { get; }
    int Version { get; }
    IEnumerable<SnapshotSection> ReadSections();
  }

  public static class SnapshotUtil
  {
    /// <summary>"DTPF" read as a little-endian number: the first four bytes of every snapshot file.</summary>
    public const uint Magic = 1179669572u;
    public const int CurrentVersion = 2;
    public const int PreviousVersion = 1;

    public static ISnapshotStorage Open(FileSystemPath indexFile, FileShare share = FileShare.Read)
    {
      return new TextSnapshotStorage(indexFile, new FileStream(indexFile.FullPath, FileMode.Open, FileAccess.Read, share));
    }

    /// <summary>Writes a snapshot file of the given version with the given sections.</summary>
    public static void Write(FileSystemPath indexFile, IEnumerable<SnapshotSection> sections, int version = CurrentVersion)
    {
      var text = new StringBuilder();
      text.Append("DTPF ").Append(version).Append('\n');
      foreach (var section in sections)
      {
        text.Append(section.Header).Append('\n');
        foreach (var line in section.Lines) text.Append(line).Append('\n');
      }
      File.WriteAllText(indexFile.FullPath, text.ToString(), new UTF8Encoding(false));
    }

    public static long GetLength(IProgressIndicator progress, FileSystemPath indexFile)
    {
      return new FileInfo(indexFile.FullPath).Length;
    }

    public static void Move(IProgressIndicator progress, FileSystemPath from, FileSystemPath to)
    {
      File.Move(from.FullPath, to.FullPath);
    }

    private sealed class TextSnapshotStorage : ISnapshotStorage
    {
      private readonly Stream myStream;
      private readonly string[] myLines;

      public TextSnapshotStorage(FileSystemPath indexFile, Stream stream)
      {
        IndexFile = indexFile;
        myStream = stream;
        var header = new byte[4];
        Magic = stream.Read(header, 0, header.Length) == header.Length ? BitConverter.ToUInt32(header, 0) : 0;
        stream.Position = 0;
        using (var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, true))
          myLines = reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        int version;
        var words = myLines[0].Split(' ');
        Version = words.Length > 1 && int.TryParse(words[1], out version) ? version : -1;
      }

      public FileSystemPath IndexFile { get; private set; }
      public uint Magic { get; private set; }
      public int Version { get; private set; }

      public IEnumerable<SnapshotSection> ReadSections()
      {
        string header = null;
        var lines = new List<string>();
        foreach (var line in myLines.Skip(1).Concat(new[] {"[]"}))
        {
          if (line.StartsWith("["))
          {
            if (header != null) yield return SnapshotSection.Parse(header, lines);
            header = line;
            lines = new List<string>();
          }
          else if (header != null && line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
            lines.Add(line);
          else if (header == null && line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
            throw new UnsupportedFormatException("Data before the first section");
        }
      }

      public void Dispose() { myStream.Dispose(); }
    }
  }
}

namespace JetBrains.Profiler.Snapshot.Legacy
{
  /// <summary>Reads a snapshot file section by section, after checking its magic number and version.</summary>
  public class SnapshotReader
  {
    protected void ReadSnapshot(Storage.ISnapshotStorage storage, uint magic, IProgressIndicator progress, Func<SnapshotSection, bool> callback)
    {
      if (storage.Magic != magic)
        throw new Storage.UnsupportedFormatException("'" + storage.IndexFile.Name + "' is not a performance snapshot file.");
      if (storage.Version == Storage.SnapshotUtil.PreviousVersion)
        throw new Storage.VersionMismatchException("The snapshot was saved by the previous version (" + storage.Version + ").");
      if (storage.Version != Storage.SnapshotUtil.CurrentVersion)
        throw new Storage.UnsupportedFormatException("Unknown snapshot format version " + storage.Version + ".");
      foreach (var section in storage.ReadSections())
        if (!callback(section)) return;
    }
  }
}
