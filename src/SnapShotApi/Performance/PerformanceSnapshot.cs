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
  public struct FunctionId
  {
    public FunctionId(int value) { Value = value; }
    public int Value { get; private set; }
    public override string ToString() { return Value.ToString(); }
  }

  public class FunctionInfo
  {
    public FunctionInfo(string module, string signature) { Module = module; Signature = signature; }
    public string Module { get; private set; }
    public string Signature { get; private set; }
  }

  public static class DataConstants
  {
    public static readonly DataConstant<PerformanceSnapshot> Snapshot = new DataConstant<PerformanceSnapshot>("Snapshot");
  }

  /// <summary>A performance snapshot: its environment, its functions and the call tree of all its threads.</summary>
  public class PerformanceSnapshot : ISnapshot
  {
    private readonly IList<SnapshotSection> mySections;
    private readonly Dictionary<int, FunctionInfo> myFunctions;
    private readonly string myPresentableName;

    private PerformanceSnapshot(FileSystemPath indexFile, bool isTemporary, string presentableName, IList<SnapshotSection> sections)
    {
      IndexFile = indexFile;
      myPresentableName = presentableName;
      IsTemporaryStorage = IsNotSaved = isTemporary;
      LastSavedLocation = new Property<FileSystemPath>("LastSavedLocation", indexFile);
      mySections = sections;
      Environment = new EnvironmentSection(sections.Where(s => s.Type == SectionType.SectionEnvironment).SelectMany(s => s.Lines));
      myFunctions = new Dictionary<int, FunctionInfo>();
      foreach (var line in sections.Where(s => s.Type == SectionType.SectionFunctions).SelectMany(s => s.Lines))
      {
        var words = line.Trim().Split(new[] {' '}, 3);
        int id;
        if (words.Length < 3 || !int.TryParse(words[0], out id)) throw new System.IO.InvalidDataException("Bad function line '" + line + "'");
        myFunctions[id] = new FunctionInfo(words[1], words[2]);
      }
      Root = new CallTreeNode(null, new FunctionId(), "All threads", 0, 0);
      int index = 0;
      foreach (var section in sections.Where(s => s.Type == SectionType.SectionCallTree))
        new CallTreeSection(section, index++).AddTo(Root, this);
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

    /// <summary>Why the snapshot was taken, as its environment says; the sizes of its tables; the node whose children are its threads.</summary>
    public string Reason { get { return Environment.Reason; } }
    public int FunctionsCount { get { return myFunctions.Count; } }
    public int ModulesCount { get { return myFunctions.Values.Select(f => f.Module).Distinct().Count(); } }
    public CallTreeNode RootNodeByThread { get { return Root; } }

    public bool IsSamplingMode
    {
      get { string type; return Environment.TryGetValue("ProfilingType", out type) && type == "Sampling"; }
    }

    public string PresentableName { get { return myPresentableName ?? LastSavedLocation.Value.Name; } }

    public string PresentableShortNameWithoutDate { get { return LastSavedLocation.Value.NameWithoutExtension; } }

    public FunctionInfo GetFunction(FunctionId id)
    {
      FunctionInfo function;
      return myFunctions.TryGetValue(id.Value, out function) ? function : null;
    }

    public string GetSignature(FunctionId id)
    {
      var function = GetFunction(id);
      return function == null ? "Function " + id : function.Signature;
    }

    /// <summary>Reads a snapshot file of the current format.</summary>
    public static PerformanceSnapshot Load(FileSystemPath indexFile, bool isTemporary, string presentableName = null)
    {
      var sections = new List<SnapshotSection>();
      using (var storage = SnapshotUtil.Open(indexFile))
        new Reader().Read(storage, sections.Add);
      return new PerformanceSnapshot(indexFile, isTemporary, presentableName, sections);
    }

    /// <summary>Writes the snapshot to the file, which becomes its saved location.</summary>
    public void SaveAs(FileSystemPath file)
    {
      SnapshotUtil.Write(file, mySections);
      IsNotSaved = false;
      LastSavedLocation.Value = file;
    }

    private sealed class Reader : SnapshotReader
    {
      public void Read(ISnapshotStorage storage, System.Action<SnapshotSection> add)
      {
        ReadSnapshot(storage, SnapshotUtil.Magic, NullProgressIndicator.Instance, section => { add(section); return true; });
      }
    }
  }
}
