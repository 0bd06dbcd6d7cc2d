/*
 * Defines attribute-mapped commands and option groups for the current command-line style: the
 * "start" command that launches an executable under profiling, the "xmlfile" command, and the
 * Timeline and Tracing profiling-type groups chosen through the "profiling-type" group. Commands
 * have a parameterless constructor for the mapper and a full constructor for code that builds them
 * directly, such as the deprecated-options conversion and the usage examples. Consumers read the
 * result through properties, and the start and attach option variants differ only in the marker
 * interface that decides which command accepts them.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.Profiler.Attributes;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions {
  [CommandDefinition("start", HelpText = "Start a standalone .NET application under profiling")]
  public sealed class StartCommand : DefaultModeCommand, IStandaloneCommand {
    /// <summary>
    /// Holds one of the four start variants; the full constructor accepts only
    /// IProfileTypeOptionsStart, while the property exposes it as the general interface.
    /// </summary>
    [OptionOrder(2999), ExplicitGroup("<profiling-type>", "profiling-type", typeof(TimelineProfileTypeOptionsStart), typeof(SamplingProfileTypeOptionsStart),
                                      typeof(TracingProfileTypeOptionsStart), typeof(LineByLineProfileTypeOptionsStart),
                                      HelpText = "Profiling type. If not specified, the 'Sampling' type is used\nDepending on ${FormattedKey}, you can specify additional parameters:")]
    private readonly IProfileTypeOptions myProfileType;
    /// <summary>
    /// Required when parsed and marked with NixOptionFilter; instances built in code get
    /// ProfileRuntime.Any unless runtime is passed, as in the Windows examples below.
    /// </summary>
    [OptionOrder(2000), NixOptionFilter, EnumOption("framework", typeof(ProfileRuntime), IsRequired = true, HelpText = "Specifies the runtime used to run the profiled application.")]
    private readonly ProfileRuntime myRuntime;
    /// <summary>
    /// Giving the key without a value yields "*", so every child process is profiled; leaving it
    /// out keeps the field null.
    /// </summary>
    [OptionOrder(3000), StringOption("profile-child", SymbolicValue = "<mask>", EmptyValue = "*",
                                     HelpText = "Profile child processes started by the profiled application. To specify which child processes must be profiled, use the <mask> by process name. The default mask is * (all child processes)\nLinux and macOS: In the Timeline profiling mode for NetCore framework, only .NET 5+ child processes are supported.")]
    private readonly string myProfileChildMask;
    [OptionOrder(3000), DirectoryOption("work-dir", MustExist = true, HelpText = "Path to the working directory of the profiled application")]
    private readonly FileSystemPath myWorkingDirectory;
    [OptionOrder(int.MaxValue), ExecutableOption(1, "<executable>", IsRequired = true, HelpText = "Path to the executable of the profiled application")]
    private readonly FileSystemPath myExecutable;
    /// <summary>
    /// Everything after the executable at position 1 lands here as one string; an executable or
    /// argument beginning with a dash needs "--" before it to be parsed as positional.
    /// </summary>
    [OptionOrder(int.MaxValue), NonKeyedTail(2, HelpText = @"Application arguments. If argument (or <executable>) starts with dash (-), use double dash (--) to escape it. See the examples below")]
    private readonly string myArguments;

    public StartCommand() { }

    /// <summary>
    /// Forwards the shared settings to the base in the base's own parameter order, which differs
    /// from this constructor's order; callers such as the deprecated conversion pass arguments
    /// positionally and depend on this signature.
    /// </summary>
    public StartCommand(string storeSnapshotLocation, IProfileTypeOptionsStart profileType, FileSystemPath executable, string arguments = null,
                        FileSystemPath workingDirectory = null, string profileChildMask = null,
                        bool useApi = false, TimeSpan? takeSnapshotTimeout = null,
                        bool transparentExitCodeOption = false, bool noCheckForUpdates = false,
                        ProfileRuntime runtime = ProfileRuntime.Any)
      : base(takeSnapshotTimeout, transparentExitCodeOption, storeSnapshotLocation, useApi, noCheckForUpdates) {
      myProfileType = profileType;
      myProfileChildMask = profileChildMask;
      myWorkingDirectory = workingDirectory;
      myExecutable = executable;
      myArguments = arguments;
      myRuntime = runtime;
    }

    public override IProfileTypeOptions ProfileTypeOption => myProfileType;
    public FileSystemPath Application => myExecutable;
    public string Arguments => myArguments;
    public FileSystemPath WorkingDirectory =>myWorkingDirectory;

    public string ProfileProcessesMask => myProfileChildMask;


    public ProfileRuntime Runtime => myRuntime;

    /// <summary>
    /// Yields five help examples: the first two wrap the command in DotTraceProfileOptions with an
    /// explicit runtime under NixOptionFilter, the last three are plain commands under
    /// WindowsOptionFilter with runtime left at Any.
    /// </summary>
    [UsageExamples]
    public static IEnumerable<UsageExample> GetExamples() {
      yield return new UsageExample(new DotTraceProfileOptions(
                                      new StartCommand("snapshot.dtp", new SamplingProfileTypeOptionsStart(),
                                                       FileSystemPath.Parse(@"/usr/bin/dotnet"), @"./MyNetCoreApp.dll", runtime: ProfileRuntime.NetCore)),
                                    "Profile the 'MyApp' .NET Core application using the 'Sampling' mode, save a snapshot to the 'snapshot.dtp' file in the current directory:",
                                    new NixOptionFilter());
      yield return new UsageExample(new DotTraceProfileOptions(
                                      new StartCommand("snapshot.dtp", new TimelineProfileTypeOptionsStart(),
                                                       FileSystemPath.Parse(@"/usr/bin/mono"), @"MyApp.exe", runtime: ProfileRuntime.Mono)),
                                    "Profile the 'MyApp.exe' Mono application using the 'Timeline' mode, save a snapshot to the 'snapshot.dtp' file in the current directory:",
                                    new NixOptionFilter());
      yield return new UsageExample(new StartCommand("snapshot.dtp", new SamplingProfileTypeOptionsStart(), FileSystemPath.Parse("MyApp.exe")),
                                    "Profile the standalone application 'MyApp.exe' using the default 'Sampling' mode; save a snapshot to the 'snapshot.dtp' file in the current directory:",
                                    new WindowsOptionFilter());
      yield return new UsageExample(
        new StartCommand("snapshot.dtp", new TracingProfileTypeOptionsStart(), FileSystemPath.Parse("MyApp.exe"), "arg1 /arg2"),
        "Profile the standalone application 'MyApp.exe' with arguments 'arg1 /arg2' using the 'Tracing' profiling mode; save a snapshot to the 'snapshot.dtp' file in the current directory:",
        new WindowsOptionFilter());
      // The dash-leading executable "-.exe" and argument "-arguments" show the double-dash
      // escaping described for the tail arguments.
      yield return new UsageExample(new StartCommand("snapshot.dtp", new LineByLineProfileTypeOptionsStart(), FileSystemPath.Parse("-.exe"), "-arguments"),
                                    "Profile the standalone application '" + @"-.exe" + "' with the argument '-arguments' using the 'LineByLine' profiling mode; save a snapshot to the 'snapshot.dtp' file in the current directory:",
                                    new WindowsOptionFilter());
    }
  }

  /// <summary>
  /// Grouped as advanced "deprecated" options and reached as sub-options of the Timeline base.
  /// </summary>
  [AdvancedOptions("deprecated")]
  public class TimelineProfileTypeDeprecatedOptions {
    [WindowsOptionFilter, BoolOption("download-symbols", HelpText = "The option is deprecated and has no effect. Symbol download is now performed when you open the collected snapshot for the first time. The option is kept for compatibility with existing scripts and may be removed in a future version.")]
    public readonly bool DownloadSymbols;
  }

  [ExplicitGroupDefinition("profiling-type", "Timeline")]
  public abstract class TimelineProfileTypeOptionsBase : ProfileTypeOptionsBase {
    [WindowsOptionFilter, BoolOption("collect-native-allocations", HelpText = "Collect data on native memory allocation. Important! This option slows down the profiled application")]
    public readonly bool CollectNativeAllocations;
    [BoolOption("disable-tpl", HelpText = @"If specified, may improve performance, but snapshots will lack TPL data: there will be no 'Task' nodes in Call Tree, 'async' call nodes will be shown without 'await' and 'continuations' parts")]
    public readonly bool DisableTpl;
    [WindowsOptionFilter, BoolOption("disable-debug-output", HelpText = @"Collect debug output")]
    public readonly bool DisableDebugOutput;
    [WindowsOptionFilter, BoolOption("ask-uac-elevation", HelpText = @"If a profiling session requires administrative privileges, dotTrace will ask for UAC elevation. Otherwise, the session will fail. By default, false")]
    public readonly bool AskUacElevation;
    /// <summary>
    /// The constructor creates this object, so DownloadSymbols has something to read, false by
    /// default, even on instances built in code rather than by the mapper.
    /// </summary>
    [SubOptions] private readonly TimelineProfileTypeDeprecatedOptions myInternalOptions;
    public bool DownloadSymbols => myInternalOptions.DownloadSymbols;

    /// <summary>
    /// Fixes the profiling type to Timeline for both the start and attach variants.
    /// </summary>
    protected TimelineProfileTypeOptionsBase() : base(ProfileType.Timeline) {
      myInternalOptions = new TimelineProfileTypeDeprecatedOptions();
    }
  }

  /// <summary>
  /// Start and attach variants carry identical options; only the marker interface differs, letting
  /// CommandLineMode hand each to StartCommand or AttachCommand.
  /// </summary>
  public class TimelineProfileTypeOptionsStart : TimelineProfileTypeOptionsBase, IProfileTypeOptionsStart { }

  public class TimelineProfileTypeOptionsAttach : TimelineProfileTypeOptionsBase, IProfileTypeOptionsAttach { }

  [ExplicitGroupDefinition("profiling-type", "Tracing")]
  public class TracingProfileTypeOptionsStart : PerformanceProfileTypeOptions, IProfileTypeOptionsStart {
    /// <summary>
    /// One constructor takes an explicit time measurement, the other leaves it to the base class.
    /// </summary>
    public TracingProfileTypeOptionsStart(PerformanceTimeMeasurement timeMeasurement) : base(ProfileType.Tracing, timeMeasurement) { }
    public TracingProfileTypeOptionsStart() : base(ProfileType.Tracing) { }
  }

  /// <summary>
  /// Derives from BaseModeCommand, not DefaultModeCommand, and its base constructor takes the
  /// shared settings in a different order than StartCommand's.
  /// </summary>
  [WindowsOptionFilter]
  [CommandDefinition("xmlfile", HelpText = @"Profile an application using settings from an XML configuration file (can be created with the Configuration2Xml tool).")]
  public sealed class XmlFileCommand : BaseModeCommand, IXmlModeCommand {
    /// <summary>
    /// The config path is positional argument 1 and carries the lowest OptionOrder value in this
    /// file.
    /// </summary>
    [OptionOrder(0), FileOption(1, "<config-path>", MustExist = true, IsRequired = true, HelpText = "Path to the XML configuration file")]
    private readonly FileSystemPath myConfigPath;

    public XmlFileCommand() : base() { }

    /// <summary>
    /// Unlike StartCommand there is no use-API flag; the remaining settings pass straight to the
    /// base.
    /// </summary>
    public XmlFileCommand(FileSystemPath configPath, string storeSnapshotLocation, TimeSpan? takeSnapshotTimeout = null,
                     bool transparentExitCodeOption = false, bool noCheckForUpdates = false)
      : base(storeSnapshotLocation, takeSnapshotTimeout, transparentExitCodeOption, noCheckForUpdates) {
      myConfigPath = configPath;
    }

    public FileSystemPath ConfigPath => myConfigPath;
  }
}
