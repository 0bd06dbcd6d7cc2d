// Stand-in for the outside platform library JetBrains.Util (and JetBrains.Util.Processes, JetBrains.Common.Util,
// JetBrains.Diagnostics): file system paths, platform facts, command-line quoting and the logger interface.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using JetBrains.Lifetimes;

namespace JetBrains.Util
{
  public enum FileSystemPathInternStrategy { INTERN, TRY_GET_INTERNED_BUT_DO_NOT_INTERN }

  /// <summary>An absolute (or empty) file system path.</summary>
  public sealed class FileSystemPath : IEquatable<FileSystemPath>
  {
    public static readonly FileSystemPath Empty = new FileSystemPath("");

    private FileSystemPath(string path) { FullPath = path; }

    /// <summary>
    /// This stub ignores the intern strategy and builds a new object on each call, unlike the
    /// platform's FileSystemPath, which can intern paths. Paths here are only equal by value
    /// through Equals, never by reference.
    /// </summary>
    public static FileSystemPath Parse(string path, FileSystemPathInternStrategy strategy = FileSystemPathInternStrategy.INTERN) =>
      string.IsNullOrEmpty(path) ? Empty : new FileSystemPath(path.Length > 1 ? path.TrimEnd('/', '\\') is var t && t.Length > 0 ? t : path : path);

    public string FullPath { get; }
    public string FileAccessPath => FullPath;
    public bool IsEmpty => FullPath.Length == 0;
    public string Name => Path.GetFileName(FullPath);
    public string NameWithoutExtension => Path.GetFileNameWithoutExtension(FullPath);
    public string ExtensionNoDot => Path.GetExtension(FullPath).TrimStart('.');
    public FileSystemPath Directory => Parse(Path.GetDirectoryName(FullPath));
    public bool ExistsFile => !IsEmpty && File.Exists(FullPath);
    public bool ExistsDirectory => !IsEmpty && System.IO.Directory.Exists(FullPath);

    public FileSystemPath Combine(string name) => Parse(Path.Combine(FullPath, name ?? ""));
    public static FileSystemPath operator /(FileSystemPath path, string name) => path.Combine(name);

    public Stream OpenStream(FileMode mode, FileAccess access, FileShare share) => new FileStream(FullPath, mode, access, share);
    public void DeleteFile() => File.Delete(FullPath);
    public void CopyFile(FileSystemPath target, bool overwrite = true) => File.Copy(FullPath, target.FullPath, overwrite);

    public bool Equals(FileSystemPath other) => other != null && other.FullPath == FullPath;
    public override bool Equals(object obj) => Equals(obj as FileSystemPath);
    public override int GetHashCode() => FullPath.GetHashCode();
    public override string ToString() => FullPath;
  }

  public static class FileSystemPathEx
  {
    public static bool IsNullOrEmpty(this FileSystemPath path) => path == null || path.IsEmpty;
    public static FileSystemPath GetPath(Assembly assembly) => FileSystemPath.Parse(assembly.Location);
    public static string QuoteIfNeeded(this FileSystemPath path) => CommandLineUtil.QuoteIfNeeded(path.FullPath);
  }

  public static class FileSystemUtil
  {
    public static FileSystemPath GetCurrentDirectory() => FileSystemPath.Parse(Environment.CurrentDirectory);
  }

  public static class FileSystemDefinition
  {
    /// <summary>Creates an empty file with a new name in the directory; the lifetime's end deletes it.</summary>
    public static FileSystemPath CreateTemporaryFile(Lifetime lifetime, FileSystemPath directory, string extensionWithDot)
    {
      var path = directory.Combine(Guid.NewGuid().ToString("N").Substring(0, 12) + extensionWithDot);
      File.WriteAllBytes(path.FullPath, new byte[0]);
      lifetime.OnTermination(() => File.Delete(path.FullPath));
      return path;
    }
  }

  public static class CommandLineUtil
  {
    public static string QuoteIfNeeded(string argument)
    {
      if (string.IsNullOrEmpty(argument)) return "\"\"";
      return argument.IndexOfAny(new[] {' ', '\t', '"'}) < 0 ? argument : "\"" + argument.Replace("\"", "\\\"") + "\"";
    }
  }

  public static class StringEx
  {
    public static string FormatEx(this string format, params object[] args) => string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
    public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
    public static bool Contains(this string s, char c) => s.IndexOf(c) >= 0;
  }

  public enum RuntimePlatform { Windows, Linux, MacOsX }
  public enum ClrImplementation { NetFramework, Mono, NetCore }

  public static class PlatformUtil
  {
    public static bool IsRunningUnderWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;
    public static RuntimePlatform RuntimePlatform =>
      IsRunningUnderWindows ? RuntimePlatform.Windows : System.IO.Directory.Exists("/System/Library") ? RuntimePlatform.MacOsX : RuntimePlatform.Linux;
    /// <summary>
    /// This stub only tells Mono from the .NET Framework, so it reports NetFramework even on .NET
    /// Core. The platform's PlatformUtil reports NetCore there.
    /// </summary>
    public static ClrImplementation RuntimeClrImplementation => Type.GetType("Mono.Runtime") != null ? ClrImplementation.Mono : ClrImplementation.NetFramework;
  }

  /// <summary>Writes messages of a source to the listeners of JetBrains.Util.Logging.LogManager.</summary>
  public interface ILogger
  {
    void Log(Diagnostics.LoggingLevel level, string message);
  }

  public static class LoggerEx
  {
    public static void Info(this ILogger logger, string format, params object[] args) => logger.Log(Diagnostics.LoggingLevel.INFO, F(format, args));
    public static void Warn(this ILogger logger, string format, params object[] args) => logger.Log(Diagnostics.LoggingLevel.WARN, F(format, args));
    public static void Error(this ILogger logger, string format, params object[] args) => logger.Log(Diagnostics.LoggingLevel.ERROR, F(format, args));
    public static void Trace(this ILogger logger, string format, params object[] args) => logger.Log(Diagnostics.LoggingLevel.TRACE, F(format, args));
    public static void Verbose(this ILogger logger, string format, params object[] args) => logger.Log(Diagnostics.LoggingLevel.VERBOSE, F(format, args));
    public static void LogOuterDataException(this ILogger logger, Exception e) =>
      logger.Log(Diagnostics.LoggingLevel.ERROR, e.InnerException == null ? e.Message : e.Message + " " + e.InnerException.Message);

    private static string F(string format, object[] args) => args.Length == 0 ? format : string.Format(format, args);
  }
}

namespace JetBrains.Util.Processes
{
  public static class ProcessorUtil
  {
    public static Architecture ProcessArchitecture => RuntimeInformation.ProcessArchitecture;
  }
}

namespace JetBrains.Diagnostics
{
  public enum LoggingLevel { OFF, FATAL, ERROR, WARN, INFO, VERBOSE, TRACE }
}

namespace JetBrains.Common.Util
{
  /// <summary>Greeting lines of the command-line tools.</summary>
  public static class CLI
  {
    public static string GreetingOf(string badge) =>
      badge + " " + typeof(CLI).Assembly.GetName().Version.ToString(3) + ", " + RuntimeInformation.OSDescription.Trim();
  }
}
