using System;
using JetBrains.DataFlow;
using JetBrains.Profiler.Snapshot.Interface.Section.Environment;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotApi
{
  /// <summary>An open snapshot: the file it was read from, where it was last saved, and its names.</summary>
  public interface ISnapshot
  {
    FileSystemPath IndexFile { get; }
    IProperty<FileSystemPath> LastSavedLocation { get; }
    /// <summary>Whether the snapshot lives only in temporary storage and is not saved yet.</summary>
    bool IsNotSaved { get; }
    string PresentableName { get; }
    string PresentableShortNameWithoutDate { get; }
    EnvironmentSection Environment { get; }
    /// <summary>The snapshot's own components (the [SnapshotComponent] classes).</summary>
    Application.Components.IComponentContainer ComponentContainer { get; }
  }

  /// <summary>A class the snapshot's own component container builds, with the snapshot and its lifetime.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class SnapshotComponentAttribute : Attribute
  {
  }
}
