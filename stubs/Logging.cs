// Stand-in for JetBrains.Util.Logging: the program's log, written to a file in the temp folder when
// enabled, with an event the exception reporters attach to.
using System;
using System.IO;

namespace JetBrains.Util.Logging
{
  public enum LoggingLevel { OFF, FATAL, ERROR, WARN, INFO, VERBOSE, TRACE }

  public static class Logger
  {
    public static bool IsLoggingEnabled { get; set; }
    public static LoggingLevel FileLoggingLevel { get; set; }
    public static string LogFile = Path.Combine(Path.GetTempPath(), "ProfilerViewer.log");

    /// <summary>Raised for every exception logged; the exception reporters listen here.</summary>
    public static event Action<Exception> ExceptionLogged;

    public static void LogMessage(LoggingLevel level, string message)
    {
      if (level <= LoggingLevel.ERROR) Console.Error.WriteLine(message);
      if (!IsLoggingEnabled || level > FileLoggingLevel) return;
      try { File.AppendAllText(LogFile, string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine)); }
      catch (IOException) { }
    }

    public static void LogMessage(string message) { LogMessage(LoggingLevel.INFO, message); }

    public static void LogError(string format, params object[] args) { LogMessage(LoggingLevel.ERROR, string.Format(format, args)); }

    public static void LogException(Exception exception) { LogException(null, exception); }

    public static void LogException(string message, Exception exception)
    {
      LogMessage(LoggingLevel.ERROR, (message == null ? "" : message + ": ") + exception);
      var handler = ExceptionLogged;
      if (handler != null) handler(exception);
    }

    public static T? Catch<T>(Func<T> func) where T : struct
    {
      try { return func(); }
      catch (Exception e) { LogException(e); return null; }
    }

    public static void Catch(Action action)
    {
      try { action(); }
      catch (Exception e) { LogException(e); }
    }
  }
}

namespace JetBrains.Util
{
  public static class LoggerEx
  {
    /// <summary>Runs the action; an exception it throws is logged silently, not passed on.</summary>
    public static void CatchSilent(this ILogger logger, Action action)
    {
      try { action(); }
      catch (Exception e) { logger.LogExceptionSilently(e); }
    }
  }
}
