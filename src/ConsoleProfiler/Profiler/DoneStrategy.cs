/*
 * Decides where profiler snapshots are written and moves each finished snapshot there. The
 * constructor resolves the user's file-or-directory argument into a directory and a file name. It
 * then checks that the directory exists and that the target can be created, failing early with
 * ArgumentException. SaveSnapshot then asks GenerateNewSnapshotPath for a numbered path per
 * snapshot, moves the index file there and records the result, setting HasErrorsOnSavingSnapshot
 * when any step fails. OnLogDone copies finished profiler logs into an optional directory and
 * writes a marker line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Util;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  public class DoneStrategy : IDoneStrategy
  {
    [CanBeNull] private readonly FileSystemPath myCoreLogsDir;
    private readonly bool myOverwrite;
    private readonly ILogger myLogger;
    /// <summary>
    /// Characters that end a directory part of a path; ':' is included so a bare drive such as "C:"
    /// also counts as a directory.
    /// </summary>
    private const string DirectoryDelimiters = "\\/:";

    int mySnapshotsTaken;
    readonly FileSystemPath mySaveSnapshotDirPath;
    readonly string mySaveSnapshotName;

    /// <summary>
    /// Only successfully moved snapshots are added, so TakenSnapshotsCount can be lower than the
    /// number of paths generated.
    /// </summary>
    readonly IList<FileSystemPath> myTakenSnapshots;

    public DoneStrategy(string fileOrDirectoryPath, [CanBeNull] FileSystemPath coreLogsDir, string defaultExtensionWithDot,
                        bool overwrite)
    {
      myCoreLogsDir = coreLogsDir;
      myOverwrite = overwrite;
      myLogger = Logger.GetLogger<DoneStrategy>();
      myTakenSnapshots = new List<FileSystemPath>();

      var directoryPath = FileSystemPathHelper.BuildAbsolutePathFromCommandLine(fileOrDirectoryPath);
      if (directoryPath != null && directoryPath.ExistsDirectory)
      {
        mySaveSnapshotDirPath = directoryPath;
      }
      else
      {
        // For "out\snap.dtp" this yields directory "out" and name "snap.dtp"; for a path ending in
        // a delimiter, ".", or "..", the whole path stays the directory.
        ExtractFileName(fileOrDirectoryPath, out mySaveSnapshotDirPath, out mySaveSnapshotName);
      }

      if (mySaveSnapshotName == null)
      {
        // Only the generated temporary file's name is kept, with the default extension; it is
        // combined with the directory later.
        mySaveSnapshotName = Lifetime.Using(lt => FileSystemDefinition
          .CreateTemporaryFile(lt, mySaveSnapshotDirPath, defaultExtensionWithDot).Name);
      }

      // Covers a null or empty argument, for which ExtractFileName returns no directory.
      if (FileSystemPathEx.IsNullOrEmpty(mySaveSnapshotDirPath))
      {
        mySaveSnapshotDirPath = FileSystemUtil.GetCurrentDirectory();
      }

      if (!mySaveSnapshotDirPath.ExistsDirectory)
      {
        throw new ArgumentException(string.Format("The directory {0} doesn't exist",
          CommandLineUtil.QuoteIfNeeded(mySaveSnapshotDirPath.FullPath)));
      }

      var fullTargetPath = mySaveSnapshotDirPath.Combine(mySaveSnapshotName);
      if (fullTargetPath.ExistsFile && !myOverwrite)
      {
        throw new ArgumentException(string.Format("The file {0} already exists",
          CommandLineUtil.QuoteIfNeeded(fullTargetPath.FullPath)));
      }

      // Probe that the target can be created. FileMode.Create truncates an existing file, so with
      // overwrite on, an existing file is emptied and deleted here.
      try
      {
        fullTargetPath.OpenStream(FileMode.Create, FileAccess.ReadWrite, FileShare.None).Dispose();
        fullTargetPath.DeleteFile();
      }
      catch (Exception e)
      {
        throw new ArgumentException(string.Format("Cannot create {0} file.",
          CommandLineUtil.QuoteIfNeeded(fullTargetPath.FullPath)), e);
      }
    }

    public FileSystemPath SaveSnapshot(SnapshotDoneEventArgs args)
    {
      if (args == null)
        throw new ArgumentNullException("args");

      try
      {
        Logger.LogMessage("[CustomAction] OnSnapshotDone indexFile='{0}'{1}",
          args.IndexFile, args.SnapshotIdentity.ToLog());

        // The counter advances even if the move below fails, so a later snapshot gets the next
        // number, not this one.
        FileSystemPath newFilePath = GenerateNewSnapshotPath();

        try
        {
          if (newFilePath.ExistsFile && !myOverwrite)
            throw new IOException("File already exists");

          SnapshotUtil.Move(NullProgressIndicator.Create(), args.IndexFile, newFilePath);
          myTakenSnapshots.Add(newFilePath);

          return newFilePath;
        }
        catch (Exception ex)
        {
          // Wraps the failure with the target path; the outer catch still sees it and flags the
          // error.
          throw new Exception(string.Format("Cannot save snapshot to {0}",
            CommandLineUtil.QuoteIfNeeded(newFilePath.FullPath)), ex);
        }
      }
      catch (Exception)
      {
        HasErrorsOnSavingSnapshot = true;
        throw;
      }
    }

    public bool HasErrorsOnSavingSnapshot { get; private set; }

    public FileSystemPath GenerateNewSnapshotPath()
    {
      // Interlocked keeps numbering unique if snapshots complete on several threads. For
      // "snapshot.dtp" the first call returns it as is, and the second returns "snapshot-2.dtp".
      var snapshotsTaken = Interlocked.Increment(ref mySnapshotsTaken);
      var fullTargetPath = mySaveSnapshotDirPath.Combine(mySaveSnapshotName);
      if (snapshotsTaken == 1)
        return fullTargetPath;

      return fullTargetPath.Directory.Combine(string.Format("{0}-{1}.{2}", fullTargetPath.NameWithoutExtension,
        snapshotsTaken, fullTargetPath.ExtensionNoDot));
    }

    public void OnLogDone(LogDoneEventArgs args)
    {
      if (args != null)
      {
        if (!FileSystemPathEx.IsNullOrEmpty(myCoreLogsDir))
        {
          // Copied under its own name into the core logs directory, but only when that directory
          // was given.
          args.LogFile.CopyFile(myCoreLogsDir / args.LogFile.Name);
        }
        // Written on every call with non-null args, whether or not the file was copied.
        myLogger.Info(">LOG_DONE>{0}>{1}>", args.LogSource, args.LogFile.FullPath);
      }
    }

    public int TakenSnapshotsCount => myTakenSnapshots.Count;
    public IEnumerable<FileSystemPath> TakenSnapshots => myTakenSnapshots;

    public FileSystemPath SaveSnapshotDirPath
    {
      get
      {
        return mySaveSnapshotDirPath;
      }
    }

    private void ExtractFileName([CanBeNull] string sourcePath, [CanBeNull] out FileSystemPath directoryPath,
      [CanBeNull] out string fileName)
    {
      fileName = string.Empty;
      directoryPath = null;

      if (!string.IsNullOrEmpty(sourcePath))
      {
        // A double quote becomes a backslash, so a stray trailing quote is then read as a
        // directory delimiter. Surrounding spaces and tabs are dropped.
        sourcePath = sourcePath.Replace('\"', '\\').Trim(' ', '\t');

        directoryPath = FileSystemPathHelper.BuildAbsolutePath(sourcePath);
        // Split into directory and name only when the last part is a real name; for "out\" the
        // empty last part matches and nothing is split.
        if (!FileSystemPathEx.IsNullOrEmpty(directoryPath) && !TestLastNameInPath(sourcePath, DirectoryDelimiters, "")
            && !TestLastNameInPath(sourcePath, DirectoryDelimiters, ".") && !TestLastNameInPath(sourcePath, DirectoryDelimiters, ".."))
        {
          fileName = directoryPath.Name;
          directoryPath = directoryPath.Directory;
        }
      }
    }

    private static bool TestLastNameInPath(string sourcePath, string possibleDirectoryDelimiters, string lastName)
    {
      // True when the path is exactly the name, so "." or ".." alone counts as a directory.
      if (sourcePath == lastName)
      {
        return true;
      }

      if (sourcePath.Length <= lastName.Length)
      {
        return false;
      }

      if (lastName.Length > 0 && !sourcePath.EndsWith(lastName))
      {
        return false;
      }

      // Checks the character just before the trailing name: for "a\.." with ".." it is '\' and
      // returns true; for "a.." it is 'a' and returns false.
      return possibleDirectoryDelimiters.Contains(sourcePath[sourcePath.Length - lastName.Length - 1]);
    }
  }
}
