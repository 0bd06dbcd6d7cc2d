using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapshotConvertorLib
{
  /// <summary>Converts a snapshot saved by the previous version of the format into a file of the current version.</summary>
  public class ConvertorSnapshotLoader
  {
    public void Load(FileSystemPath source, FileSystemPath output, IProgressIndicator progress)
    {
      using (var storage = SnapshotUtil.Open(source))
      {
        if (storage.Magic != SnapshotUtil.Magic || storage.Version != SnapshotUtil.PreviousVersion)
          throw new UnsupportedFormatException("'" + source.Name + "' is not a snapshot of the previous version.");
        SnapshotUtil.Write(output, storage.ReadSections().ToList());
      }
    }
  }
}
