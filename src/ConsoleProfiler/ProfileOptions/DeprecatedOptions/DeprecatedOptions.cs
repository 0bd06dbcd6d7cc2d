/*
 * Maps the old, backward-compatible command line onto option objects and converts them to the
 * current command types. The root DeprecatedDotTraceProfileOptions picks a configuration source,
 * CommandLineMode or XmlMode, and CommandLineMode in turn picks a target, StartImplicitCommand or
 * AttachImplicitCommand. The fields have no assignments in code, so their values come from the
 * attribute-driven command-line mapper, and the Command property is only useful after mapping.
 * Command then builds a StartCommand, AttachCommand or XmlFileCommand and adds the root-level
 * timeout and exit code settings, which every branch passes on.
 */
using System;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.DeprecatedOptions {
  [ImplicitGroupDefinition("<implicit-start>", HelpText = "Profile a standalone application.")]
  public sealed class StartImplicitCommand : IImplicitCommand {
    [FileOption("app", MustExist = true, IsRequired = true, HelpText = "path to the profiled executable")]
    public readonly FileSystemPath Application;
    [StringOption("args", SymbolicValue = "<app-arguments>", HelpText = "arguments for the profiled app")]
    public readonly string Arguments;
    [DirectoryOption("work_dir", MustExist = true, HelpText = @"path to the app working directory")]
    public readonly FileSystemPath WorkingDirectory;

    /// <summary>
    /// When omitted this stays null and reaches StartCommand as its child-process mask.
    /// </summary>
    [StringOption("child_process_filter", SymbolicValue = "<mask>", HelpText = "mask for processes you want to profile (* wildcard is supported). By default, only the first started process is profiled")]
    public readonly string ProfileProcessesMask;
  }

  [ImplicitGroupDefinition("<implicit-attach>", HelpText = "Profile an already running process.")]
  public sealed class AttachImplicitCommand : IImplicitCommand {
    [IntOption("pid", SymbolicValue = "<pid>", IsRequired = true, HelpText = "ID of the profiled process")]
    public readonly int Pid;
  }

  [ImplicitGroupDefinition("<command-line>", HelpText = @"Take profiling configuration from command-line arguments.")]
  public sealed class CommandLineMode : IMode {
    /// <summary>
    /// The chosen target type decides whether Command builds a start or an attach command.
    /// </summary>
    [ImplicitGroup("<profiling-target>", typeof(StartImplicitCommand), typeof(AttachImplicitCommand), IsRequired = true, HelpText = @"Application to be profiled: either a standalone app or a running process.")]
    public readonly IImplicitCommand ImplicitCommand;

    /// <summary>
    /// Private because callers read it only through the two properties below, which turn the enum
    /// into a fresh options object on each read.
    /// </summary>
    [EnumOption("profiling_type", typeof(ProfileType), DefaultValue = ProfileType.Sampling, HelpText = @"profiling type.")]
    private readonly ProfileType myProfileTypeOption;

    [StringOption(0, "<snapshot-path>", IsRequired = true, HelpText = @"path to the directory (or file) where performance snapshots must be saved")]
    public readonly string StoreSnapshotLocation;

    [BoolOption("use_api", HelpText = "control profiling session through API")]
    public readonly bool UseApi;

    /// <summary>
    /// Sampling, Tracing, LineByLine and Timeline each map to their start options; any other value
    /// throws, with the value in the message.
    /// </summary>
    public IProfileTypeOptionsStart ProfileTypeOptionsStart {
      get {
        switch (myProfileTypeOption) {
          case ProfileType.Sampling: return new SamplingProfileTypeOptionsStart();
          case ProfileType.Tracing: return new TracingProfileTypeOptionsStart();
          case ProfileType.LineByLine: return new LineByLineProfileTypeOptionsStart();
          case ProfileType.Timeline: return new TimelineProfileTypeOptionsStart();
          default: throw new Exception(string.Format("{0} is not supported", myProfileTypeOption));
        }
      }
    }

    /// <summary>
    /// Attach covers only Sampling and Timeline, so for example profiling_type Tracing with a pid
    /// makes this throw "Tracing is not supported" when Command reads it.
    /// </summary>
    public IProfileTypeOptionsAttach ProfileTypeOptionsAttach {
      get {
        switch (myProfileTypeOption) {
          case ProfileType.Sampling: return new SamplingProfileTypeOptionsAttach();
          case ProfileType.Timeline: return new TimelineProfileTypeOptionsAttach();
          default: throw new Exception(string.Format("{0} is not supported", myProfileTypeOption));
        }
      }
    }
  }

  [ImplicitGroupDefinition("<config-file>", HelpText = @"Take profiling configuration from an XML file (can be created with the Configuration2Xml tool).")]
  public sealed class XmlMode : IMode {
    [FileOption(0, "<config-path>", MustExist = true, IsRequired = true, HelpText = @"path to configuration file")]
    public readonly FileSystemPath ConfigPath;

    [StringOption(1, "<snapshot-path>", IsRequired = true, HelpText = @"path to the directory (or file) where performance snapshots must be saved")]
    public readonly string StoreSnapshotLocation;
  }

  [SupportsHelpKeys]
  [ImplicitGroupDefinition("<old-options-style>", HelpText = "Old (backward compatible) command line style. Expect it to be removed in future.")]
  [AppName("ConsoleProfiler")]
  public sealed class DeprecatedDotTraceProfileOptions : IProfileOptions {
    [ImplicitGroup("<config-source>", typeof(CommandLineMode), typeof(XmlMode), IsRequired = true, HelpText = @"Profiling configuration source: either XML file or command-line arguments. See details below.")]
    private readonly IMode myCommand;

    /// <summary>
    /// Converted with TimeSpan.FromSeconds in every branch of Command, so 90 becomes 1 minute 30
    /// seconds and an omitted value becomes TimeSpan.Zero.
    /// </summary>
    [IntOption("timeout", SymbolicValue = "<timeout-in-sec>", HelpText = @"Maximal profiling session time in seconds. Once the session ends, the profiler automatically takes a performance snapshot. 0 or no timeout parameter disables finishing session by timeout.")]
    private readonly int myTakeSnapshotTimeout;

    [BoolOption("transparent_exit_code", HelpText = @"Return exit code of the profiled app. If profiling fails, the profiler returns -1.")]
    private readonly bool myTransparentExitCodeOption;

    [FileOption("log_file", HelpText = "File name for saving logs")]
    private FileSystemPath myLogFile;

    [BoolOption("debug_logging", HelpText = "Enable debug logging")]
    private readonly bool myDebugLogging;

    [BoolOption("no-check-for-updates", Alias = "no-updates", HelpText = "Disable checking for updates")]
    private readonly bool myNoCheckForUpdates;

    /// <summary>
    /// Builds a new command object on every read from the mapped fields; the XML source needs no
    /// target, while the command-line source branches again on its target.
    /// </summary>
    public IBaseMode Command {
      get {
        if (myCommand is XmlMode xmlMode) {
          return new XmlFileCommand(xmlMode.ConfigPath, xmlMode.StoreSnapshotLocation, TimeSpan.FromSeconds(myTakeSnapshotTimeout), myTransparentExitCodeOption);
        }
        if (myCommand is CommandLineMode commandLineMode) {
          if (commandLineMode.ImplicitCommand is StartImplicitCommand startImplicitCommand) {
            // Arguments go positionally, so their order must match the StartCommand constructor;
            // runtime is not passed and keeps its default.
            return new StartCommand
              (commandLineMode.StoreSnapshotLocation,
               commandLineMode.ProfileTypeOptionsStart, 
               startImplicitCommand.Application,
               startImplicitCommand.Arguments,
               startImplicitCommand.WorkingDirectory,
               startImplicitCommand.ProfileProcessesMask,
               commandLineMode.UseApi,
               TimeSpan.FromSeconds(myTakeSnapshotTimeout),
               myTransparentExitCodeOption, myNoCheckForUpdates);
          }
          if (commandLineMode.ImplicitCommand is AttachImplicitCommand attachImplicitCommand) {
            // Uses ProfileTypeOptionsAttach, so an unsupported profiling type surfaces here as an
            // exception rather than at parse time.
            return new AttachCommand
              (commandLineMode.StoreSnapshotLocation,
               commandLineMode.ProfileTypeOptionsAttach,
               attachImplicitCommand.Pid,
               commandLineMode.UseApi,
               TimeSpan.FromSeconds(myTakeSnapshotTimeout), myTransparentExitCodeOption, myNoCheckForUpdates);
          }
        }
        // Reached when myCommand or the target is null or of another type, for example if Command
        // is read on an instance the mapper never filled.
        throw new InvalidOperationException();
      }
    }

    public FileSystemPath LogFile => myLogFile;

    /// <summary>
    /// The old style has no options for core logs or a temporary directory, so both are always null
    /// here.
    /// </summary>
    public FileSystemPath CoreLogsDir => null;
    public FileSystemPath TempDirectory => null;
    public bool DebugLogging => myDebugLogging;
  }
}
