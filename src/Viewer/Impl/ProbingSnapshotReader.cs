/*
 * Classifies a snapshot file by reading it once with the base snapshot reader, building each
 * call-tree section along the way, and mapping the exception type that stops the read to a
 * ProbeResult. A read that completes yields Continue. The exception's message is kept in
 * AuxMessage for error dialogs.
 */
using JetBrains.Application.Progress;
using JetBrains.dotTrace.Snapshot.Performance.Section;
using JetBrains.Profiler.Snapshot.Interface;
using JetBrains.Profiler.Snapshot.Legacy;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;
using System;
using System.IO;

namespace JetBrains.dotTrace.Viewer.Impl
{
  class ProbingSnapshotReader : SnapshotReader
  {
    public enum ProbeResult
    {
      Continue,
      Mismatch,
      CancelReading,
      NoAccess,
      CantRead
    }

    public string AuxMessage { get; private set; }
    /// <summary>
    /// Expected header value passed to ReadSnapshot.
    /// </summary>
    const uint Magic = 1179669572u;

    public ProbeResult ProbeLoad(FileSystemPath indexFile)
    {
      try
      {
        // Reset on each call so a message from an earlier probe never carries into this result.
        AuxMessage = string.Empty;
        using (var reader = SnapshotUtil.Open(indexFile, FileShare.Read | FileShare.Delete))
        {
          ReadSnapshot(reader, Magic, NullProgressIndicator.Instance, section =>
          {
            switch (section.Type)
            {
              case SectionType.SectionCallTree:
                // Constructed and discarded, so any exception its constructor raises for this
                // section surfaces through the catches below.
                new CallTreeSection(section, 0);
                break;
            }
            return true;
          });
        }

        return ProbeResult.Continue;
      }
      catch (UnsupportedFormatException e)
      {
        SaveText(e);
        return ProbeResult.CancelReading;
      }
      catch (VersionMismatchException e)
      {
        SaveText(e);
        return ProbeResult.Mismatch;
      }
      catch (UnauthorizedAccessException e)
      {
        SaveText(e);
        return ProbeResult.NoAccess;
      }
      catch (NotSupportedException e)
      {
        SaveText(e);
        return ProbeResult.CantRead;
      }
      catch (IOException e)
      {
        SaveText(e);
        return ProbeResult.CantRead;
      }
    }

    /// <summary>
    /// Keeps the previous text, which is empty after the reset, when the exception has no message.
    /// </summary>
    private void SaveText(Exception e)
    {
      if (!string.IsNullOrEmpty(e.Message))
        AuxMessage = e.Message;
    }
  }
}
