/*
 * Declares what the console profiler reads from a parsed command line, whether the new syntax or
 * the deprecated syntax produced it. IProfileOptions holds the global settings and the chosen
 * command. A command is either an XML-configured run or a default-mode run, and a default-mode run
 * either starts an application or attaches to a process.
 */
using System;
using JetBrains.CommandLine.Interop.Profiler;
using JetBrains.Profiler.Options.ProcessFilter;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces
{
  /// <summary>What a parsed command line gives, in either style.</summary>
  public interface IProfileOptions
  {
    IBaseMode Command { get; }
    FileSystemPath LogFile { get; }
    FileSystemPath CoreLogsDir { get; }
    FileSystemPath TempDirectory { get; }
    bool DebugLogging { get; }
  }

  public interface IBaseMode
  {
    string StoreSnapshotLocation { get; }
    bool Overwrite { get; }
    TimeSpan TakeSnapshotTimeout { get; }
    bool TransparentExitCodeOption { get; }
    bool NoCheckForUpdates { get; }
  }

  public interface IXmlModeCommand : IBaseMode
  {
    FileSystemPath ConfigPath { get; }
  }

  public interface IDefaultModeCommand : IBaseMode
  {
    IProfileTypeOptions ProfileTypeOption { get; }
    bool UseApi { get; }
    bool StartImmediately { get; }
    bool StartImmediatelySpecified { get; }
    /// <summary>
    /// Messaging options may be null. MessageServiceFactory and ConfigurationBuilder both treat
    /// null as having no service input.
    /// </summary>
    MessagingServiceOptions MessagingOptions { get; }
    IProfilerCoreOptions CoreOptions { get; }
  }

  public interface IStandaloneCommand : IDefaultModeCommand
  {
    FileSystemPath Application { get; }
    string Arguments { get; }
    FileSystemPath WorkingDirectory { get; }
    string ProfileProcessesMask { get; }
    ProfileRuntime Runtime { get; }
  }

  public interface IAttachCommand : IDefaultModeCommand
  {
    IProcessSpec ProcessSpec { get; }
  }

  public interface IProfileTypeOptions
  {
    ProfileType Type { get; }
  }

  public interface IProfileTypeOptionsStart : IProfileTypeOptions { }

  public interface IProfileTypeOptionsAttach : IProfileTypeOptions { }

  /// <summary>An old-style profiling target: start or attach.</summary>
  public interface IImplicitCommand { }

  /// <summary>An old-style configuration source: command line or XML file.</summary>
  public interface IMode { }

  /// <summary>
  /// ConfigurationBuilder converts these values to the profiler's ProfilingType by name, so each
  /// name must also exist in ProfilingType.
  /// </summary>
  public enum ProfileType
  {
    Sampling,
    Tracing,
    LineByLine,
    Timeline
  }

  /// <summary>The runtime that runs the profiled application; Any lets the profiler decide.</summary>
  public enum ProfileRuntime
  {
    /// <summary>
    /// ConfigurationBuilder passes Any as a null runtime and passes every other value by its name.
    /// </summary>
    [UnavailableOptionFilter] Any,
    NetCore,
    Mono
  }

  public enum PerformanceTimeMeasurement
  {
    [UnavailableOptionFilter] Default,
    CpuInstruction,
    PerformanceCounter
  }
}
