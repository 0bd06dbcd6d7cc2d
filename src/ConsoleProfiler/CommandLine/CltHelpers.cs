/*
 * RunApplication prints a greeting and parses the arguments with the new options type, falling
 * back to the deprecated type when that parse fails. It registers the chosen options, a lifetime,
 * an exit-code holder and a console logger in a Builder, and the caller's configurator turns that
 * Builder into the actual run. The run must set the exit-code holder, or the result is failure.
 * CommandLineToolsRunnerHelpers lets an emulated process on Windows ARM64 hand over to the native
 * ARM64 build of the same tool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BeatyBit.Armature;
using JetBrains.Common.Util;
using JetBrains.Common.Util.Shell.ConsoleHelpers;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.CLI;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.CommandLine.Common
{
  /// <summary>
  /// Runs a command-line tool: parses the arguments in the new style (or else the deprecated one), prints help
  /// or errors, and otherwise hands the options to the builder configurator, which does the work.
  /// </summary>
  public static class CltHelpers
  {
    /// <summary>
    /// TOptions and TDeprecatedOptions both implement TOptionsInterface, so either parse result can
    /// be registered under that interface.
    /// </summary>
    public static int RunApplication<TOptions, TDeprecatedOptions, TOptionsInterface>(
      string[] args, string badge, Action<Builder> builderConfigurator)
      where TOptions : TOptionsInterface where TDeprecatedOptions : TOptionsInterface
    {
      Console.Out.WriteLine(CLI.GreetingOf(badge));
      var result = CommandLineMapper.Parse(typeof(TOptions), args);
      if (result.HelpRequested)
        return WriteHelp(typeof(TOptions), typeof(TDeprecatedOptions), result.HelpTopic);

      // The deprecated style is tried only when the new parse failed and either there are no
      // arguments or no argument is a new-style command name. An argument list that names a
      // new-style command therefore gets new-style errors.
      if (!result.Success && (args.Length == 0 || !IsCommandOf(typeof(TOptions), args)))
      {
        var deprecated = CommandLineMapper.Parse(typeof(TDeprecatedOptions), args);
        if (deprecated.HelpRequested)
          return WriteHelp(typeof(TDeprecatedOptions), null, null);
        // The deprecated result replaces the new one when it succeeds or consumed more arguments.
        // Example: if the new parse consumed 1 argument and the deprecated parse consumed 3, the
        // deprecated errors are shown.
        if (deprecated.Success || deprecated.Consumed > result.Consumed)
          result = deprecated;
      }

      if (!result.Success)
      {
        foreach (var error in result.Errors)
          Console.Out.WriteLine("Error: " + error);
        Console.Out.WriteLine("To see the help, use: " + CommandLineMapper.AppName(typeof(TOptions)) + " --help");
        return ExitCode.Failure;
      }

      // The lifetime ends when this method returns, and the console logger added below is tied to
      // it.
      using (var lifetime = new TransientLifetime("RunApplication"))
      {
        var consoleLogger = new CompactConsoleLogger();
        LogManager.Instance.AddOmnipresentLogger(lifetime, consoleLogger);
        var exitCode = new ConsoleApplicationExitCode();
        var builder = new Builder();
        builder.Treat<Lifetime>().AsInstance(lifetime);
        builder.Treat<TOptionsInterface>().AsInstance((TOptionsInterface) result.Options);
        builder.Treat<ConsoleApplicationExitCode>().AsInstance(exitCode);
        builder.Treat<CompactConsoleLogger>().AsInstance(consoleLogger);
        // Any exception from the configured run is logged in full at verbose level and shown to
        // the user as a single error line.
        try
        {
          builderConfigurator(builder);
        }
        catch (Exception e)
        {
          Logger.LogMessage(Diagnostics.LoggingLevel.VERBOSE, e.ToString());
          Console.Out.WriteLine("Error: " + e.Message);
          return ExitCode.Failure;
        }
        // A run that never set the exit code counts as failure.
        return exitCode.ExitCode ?? ExitCode.Failure;
      }
    }

    /// <summary>
    /// True when any argument equals one of the command names of the given options type.
    /// </summary>
    private static bool IsCommandOf(Type options, string[] args) =>
      args.Any(a => CommandLineMapper.CommandNames(options).Contains(a));

    /// <summary>
    /// Writes help for a topic. Null help text means the topic is unknown, which is reported as an
    /// error. When no topic is given, the deprecated-style help follows the new help.
    /// </summary>
    private static int WriteHelp(Type options, Type deprecatedOptions, string topic)
    {
      var help = CommandLineMapper.WriteHelp(options, topic);
      if (help == null)
      {
        Console.Out.WriteLine("Error: Unknown help topic: " + topic);
        return ExitCode.Failure;
      }
      Console.Out.Write(help);
      if (topic == null && deprecatedOptions != null)
      {
        Console.Out.WriteLine();
        Console.Out.Write(CommandLineMapper.WriteHelp(deprecatedOptions, null));
      }
      return ExitCode.Success;
    }
  }

  public static class CommandLineToolsRunnerHelpers
  {
    /// <summary>
    /// On Windows ARM64 an emulated (x86/x64) process reruns the tool's ARM64 build (arm64/ beside the tool),
    /// if there is one, and gives its exit code.
    /// </summary>
    public static bool RerunCltUnderWindowsArm64(FileSystemPath executable, string[] args, out int exitCode)
    {
      exitCode = 0;
      // Returns false and does nothing unless the process runs on Windows with an ARM64 OS while
      // the process itself is not ARM64, that is, when it runs emulated.
      if (!PlatformUtil.IsRunningUnderWindows || RuntimeInformation.OSArchitecture != Architecture.Arm64 ||
          RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
        return false;
      // The ARM64 build is looked up in an arm64 subfolder with the same file name. Example:
      // dir\tool.exe is looked up as dir\arm64\tool.exe.
      var arm64 = executable.Directory.Combine("arm64").Combine(executable.Name);
      if (!arm64.ExistsFile)
        return false;
      // The arguments are joined with spaces, each quoted where needed, to rebuild one command
      // line, and the executable is started directly rather than through the shell.
      var info = new ProcessStartInfo(arm64.FullPath, string.Join(" ", args.Select(CommandLineUtil.QuoteIfNeeded))) {UseShellExecute = false};
      using (var process = Process.Start(info))
      {
        // Blocks until the ARM64 build exits, then returns true so that the caller uses its exit
        // code.
        process.WaitForExit();
        exitCode = process.ExitCode;
      }
      return true;
    }
  }
}
