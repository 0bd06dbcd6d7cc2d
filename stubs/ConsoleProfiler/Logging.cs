// Stand-in for the outside logging library JetBrains.Util.Logging (Logger, LogManager, file listener) and the
// console helpers of JetBrains.Common.Util.Shell.ConsoleHelpers (the console logger and the exit code holder).
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Util.Logging
{
  public interface ILogEventListener
  {
    void OnLogEvent(LoggingLevel level, string source, string message);
  }

  /// <summary>Hands every log message to the listeners that are added.</summary>
  public sealed class LogManager
  {
    public static readonly LogManager Instance = new LogManager();
    private readonly List<ILogEventListener> myListeners = new List<ILogEventListener>();

    public void AddOmnipresentLogger(Lifetime lifetime, ILogEventListener listener)
    {
      lock (myListeners) myListeners.Add(listener);
      lifetime.OnTermination(() => { lock (myListeners) myListeners.Remove(listener); });
    }

    internal void Write(LoggingLevel level, string source, string message)
    {
      ILogEventListener[] listeners;
      lock (myListeners) listeners = myListeners.ToArray();
      foreach (var listener in listeners) listener.OnLogEvent(level, source, message);
    }
  }

  public static class Logger
  {
    private sealed class SourceLogger : ILogger
    {
      private readonly string mySource;
      public SourceLogger(string source) { mySource = source; }
      public void Log(LoggingLevel level, string message) => LogManager.Instance.Write(level, mySource, message);
    }

    public static ILogger GetLogger<T>() => new SourceLogger(typeof(T).Name);

    public static void LogMessage(LoggingLevel level, string format, params object[] args) =>
      LogManager.Instance.Write(level, "", args.Length == 0 ? format : string.Format(format, args));

    public static void LogMessage(string format, params object[] args) => LogMessage(LoggingLevel.VERBOSE, format, args);
  }

  /// <summary>Appends every message to a file.</summary>
  public sealed class FileLogEventListener : ILogEventListener
  {
    private readonly FileSystemPath myFile;
    public FileLogEventListener(FileSystemPath file) { myFile = file; Directory.CreateDirectory(Path.GetDirectoryName(file.FullPath)); }

    public void OnLogEvent(LoggingLevel level, string source, string message)
    {
      lock (this) File.AppendAllText(myFile.FullPath, $"{DateTime.Now:HH:mm:ss.fff} |{level}| {source} | {message}{Environment.NewLine}");
    }
  }
}

namespace JetBrains.Common.Util.Shell.ConsoleHelpers
{
  /// <summary>Writes info, warnings and errors to the console; debug lines too when Debug is set.</summary>
  public sealed class CompactConsoleLogger : ILogEventListener
  {
    public bool Debug { get; set; }

    public void OnLogEvent(LoggingLevel level, string source, string message)
    {
      lock (this)
        switch (level)
        {
          case LoggingLevel.ERROR:
          case LoggingLevel.FATAL:
            Console.Out.WriteLine("Error: " + message);
            break;
          case LoggingLevel.WARN:
            Console.Out.WriteLine("Warning: " + message);
            break;
          case LoggingLevel.INFO:
            Console.Out.WriteLine(message);
            break;
          default:
            if (Debug) Console.Out.WriteLine("[" + level + "] " + source + ": " + message);
            break;
        }
    }
  }

  /// <summary>The exit code a console tool ends with; null until someone sets it.</summary>
  public sealed class ConsoleApplicationExitCode
  {
    public int? ExitCode { get; set; }
  }
}
