/*
 * Reads a performance snapshot file into memory and presents it to the viewer. Load collects the
 * file's sections in order and passes them to the private constructor. The constructor parses the
 * environment and the function table, then adds one subtree under Root for each call-tree section.
 * FunctionInfo.Parse splits each function line into a signature and an optional source location.
 * SaveAs writes the same section list back and then marks the snapshot as saved at the new file.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Snapshot.Performance.Section;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.Profiler.Snapshot.Interface;
using JetBrains.Profiler.Snapshot.Interface.Section.Environment;
using JetBrains.Profiler.Snapshot.Legacy;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotApi.Performance
{
  /// <summary>The id of a function in the snapshot's function table; 0 for none.</summary>
  public partial struct FunctionId
  {
    /// <summary>
    /// A default FunctionId has Value 0, the id the root and the threads carry.
    /// </summary>
    public FunctionId(int value) { Value = value; }
    public int Value { get; private set; }
    public override string ToString() { return Value.ToString(); }
  }

  public class FunctionInfo
  {
    public FunctionInfo(string module, string signature) { Module = module; Signature = signature; }
    public string Module { get; private set; }
    public string Signature { get; private set; }
    /// <summary>The module's file: the snapshot names the module, an assembly.</summary>
    public FileSystemPath ModulePath { get { return FileSystemPath.Parse(Module + ".dll"); } }

    /// <summary>The source file the function is written in, and its line there; null and 0 where the snapshot has none.</summary>
    public FileSystemPath SourceFile { get; private set; }
    public int Line { get; private set; }

    /// <summary>Reads a signature, optionally followed by " @ " and the source file (relative to the snapshot's folder) and ":line".</summary>
    internal static FunctionInfo Parse(string module, string text, FileSystemPath folder)
    {
      var at = text.LastIndexOf(" @ ", System.StringComparison.Ordinal);
      var function = new FunctionInfo(module, at < 0 ? text : text.Substring(0, at));
      if (at < 0) return function;
      var source = text.Substring(at + 3).Trim();
      var colon = source.LastIndexOf(':');
      int line;
      if (colon > 0 && int.TryParse(source.Substring(colon + 1), out line)) source = source.Substring(0, colon);
      else line = 0;
      function.SourceFile = folder.Combine(source);
      function.Line = line;
      return function;
    }
  }

  public static class DataConstants
  {
    public static readonly DataConstant<PerformanceSnapshot> Snapshot = new DataConstant<PerformanceSnapshot>("Snapshot");
  }

  /// <summary>A performance snapshot: its environment, its functions and the call tree of all its threads.</summary>
  public partial class PerformanceSnapshot : ISnapshot
  {
    private readonly IList<SnapshotSection> mySections;
    private readonly Dictionary<int, FunctionInfo> myFunctions;
    private readonly string myPresentableName;
    private readonly string myReason;

    private PerformanceSnapshot(FileSystemPath indexFile, bool isTemporary, string presentableName, string reason, IList<SnapshotSection> sections)
    {
      IndexFile = indexFile;
      myReason = reason;
      myPresentableName = presentableName;
      // Both values start equal, but SaveAs clears only IsNotSaved.
      IsTemporaryStorage = IsNotSaved = isTemporary;
      // LastSavedLocation starts at the index file, so PresentableName falls back to that file's
      // name until the snapshot is saved elsewhere.
      LastSavedLocation = new Property<FileSystemPath>("LastSavedLocation", indexFile);
      mySections = sections;
      Environment = new EnvironmentSection(sections.Where(s => s.Type == SectionType.SectionEnvironment).SelectMany(s => s.Lines));
      myFunctions = new Dictionary<int, FunctionInfo>();
      foreach (var line in sections.Where(s => s.Type == SectionType.SectionFunctions).SelectMany(s => s.Lines))
      {
        // The line is split into at most three parts, so a signature with spaces stays whole. For
        // example, "12 mscorlib String.Concat(a, b)" gives id 12, module "mscorlib" and the rest
        // as the text.
        var words = line.Trim().Split(new[] {' '}, 3);
        int id;
        // One malformed line aborts loading the whole snapshot. If an id appears twice, the later
        // line replaces the earlier one.
        if (words.Length < 3 || !int.TryParse(words[0], out id)) throw new System.IO.InvalidDataException("Bad function line '" + line + "'");
        myFunctions[id] = FunctionInfo.Parse(words[1], words[2], indexFile.Directory);
      }
      // Root is registered so that GetStorageNodes can find the threads' sections beneath it.
      Root = new CallTreeNode(null, new FunctionId(), "All threads", 0, 0);
      NodeLogic.RegisterRoot(Root);
      // index counts only call-tree sections, in file order, and numbers them from 0.
      int index = 0;
      foreach (var section in sections.Where(s => s.Type == SectionType.SectionCallTree))
        new CallTreeSection(section, index++).AddTo(Root, this);
      // The root's time is the sum of its threads' times, the same sum GainManager sets after
      // recomputing.
      Root.TotalTime = Root.Children.Sum(thread => thread.TotalTime);
    }

    public FileSystemPath IndexFile { get; private set; }
    public IProperty<FileSystemPath> LastSavedLocation { get; private set; }
    public bool IsNotSaved { get; private set; }
    public bool IsTemporaryStorage { get; private set; }
    public EnvironmentSection Environment { get; private set; }
    public IComponentContainer ComponentContainer { get; internal set; }

    /// <summary>The root of the call tree: each child is a thread.</summary>
    public CallTreeNode Root { get; private set; }

    public bool IsEmpty { get { return Root.Children.Count == 0; } }

    /// <summary>Why the snapshot was opened: the command line's <c>/Reason:</c>, else the one the file records.</summary>
    public string Reason { get { return myReason ?? Environment.Reason; } }
    public int FunctionsCount { get { return myFunctions.Count; } }
    /// <summary>
    /// This counts distinct module names among the functions, so a module with no function line is
    /// not counted.
    /// </summary>
    public int ModulesCount { get { return myFunctions.Values.Select(f => f.Module).Distinct().Count(); } }
    public CallTreeNode RootNodeByThread { get { return Root; } }

    public bool IsSamplingMode
    {
      // This is true only if the environment records ProfilingType as exactly "Sampling"; the
      // comparison is case-sensitive.
      get { string type; return Environment.TryGetValue("ProfilingType", out type) && type == "Sampling"; }
    }

    public string PresentableName { get { return myPresentableName ?? LastSavedLocation.Value.Name; } }

    public string PresentableShortNameWithoutDate { get { return LastSavedLocation.Value.NameWithoutExtension; } }

    public FunctionInfo GetFunction(FunctionId id)
    {
      FunctionInfo function;
      return myFunctions.TryGetValue(id.Value, out function) ? function : null;
    }

    public Signatures.FunctionSignature GetSignature(FunctionId id)
    {
      var function = GetFunction(id);
      // An id missing from the table still gets a signature, for example "Function 7".
      return new Signatures.FunctionSignature(function == null ? "Function " + id : function.Signature);
    }

    /// <summary>Reads a snapshot file of the current format.</summary>
    public static PerformanceSnapshot Load(FileSystemPath indexFile, bool isTemporary, string presentableName = null, string reason = null)
    {
      var sections = new List<SnapshotSection>();
      // The storage is disposed once every section has been read.
      using (var storage = SnapshotUtil.Open(indexFile))
        new Reader().Read(storage, sections.Add);
      return new PerformanceSnapshot(indexFile, isTemporary, presentableName, reason, sections);
    }

    /// <summary>Writes the snapshot to the file, which becomes its saved location.</summary>
    public void SaveAs(FileSystemPath file)
    {
      // Only the sections kept from loading are written, so times changed later in the tree are
      // not saved.
      SnapshotUtil.Write(file, mySections);
      IsNotSaved = false;
      LastSavedLocation.Value = file;
    }

    private sealed class Reader : SnapshotReader
    {
      public void Read(ISnapshotStorage storage, System.Action<SnapshotSection> add)
      {
        // The callback passes every section to add and returns true for each one.
        ReadSnapshot(storage, SnapshotUtil.Magic, NullProgressIndicator.Instance, section => { add(section); return true; });
      }
    }
  }
}
