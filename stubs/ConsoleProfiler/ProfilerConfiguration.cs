// Stand-in for the profiler core's configuration types (outside): JetBrains.Profiler.Configuration,
// JetBrains.Profiler.Windows.Argument, JetBrains.Profiler.Windows.Options, the core options of
// JetBrains.CommandLine.Interop.Profiler and the process specifications of JetBrains.Profiler.Options.ProcessFilter.
using System;
using JetBrains.CommandLine.Interop.Profiler;
using JetBrains.Profiler.Options.ProcessFilter;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.Profiler.Configuration
{
  public enum ProfilingType { Sampling, Tracing, LineByLine, Timeline }

  /// <summary>What the core profiles and how.</summary>
  public sealed class ProfileConfiguration
  {
    public ProfileArgument Argument { get; set; }
    public ProfilingType ProfilingType { get; set; }
    public string TimeMeasurement { get; set; }
    public bool ControlledByApi { get; set; }
    public bool CollectDataFromStart { get; set; } = true;
    public IProfilerCoreOptions CoreOptions { get; set; }
  }
}

namespace JetBrains.Profiler.Windows.Argument
{
  public abstract class ProfileArgument { }

  /// <summary>Starts an executable; an assembly runs under the runtime named (Mono, NetCore).</summary>
  public sealed class StandaloneArgument : ProfileArgument
  {
    public StandaloneArgument(FileSystemPath executable, string arguments, FileSystemPath workingDirectory, string profileChildProcessesMask, string runtime)
    {
      Executable = executable;
      Arguments = arguments;
      WorkingDirectory = workingDirectory;
      ProfileChildProcessesMask = profileChildProcessesMask;
      Runtime = runtime;
    }

    public FileSystemPath Executable { get; }
    public string Arguments { get; }
    public FileSystemPath WorkingDirectory { get; }
    public string ProfileChildProcessesMask { get; }
    public string Runtime { get; }
  }

  /// <summary>Watches a running process.</summary>
  public sealed class AttachArgument : ProfileArgument
  {
    public AttachArgument(IProcessSpec process) { Process = process; }
    public IProcessSpec Process { get; }
    public override string ToString() => Process.ToString();
  }
}

namespace JetBrains.Profiler.Windows.Options
{
  [Flags]
  public enum CoreLogMask { None = 0, Errors = 1, Info = 2, Debug = 4, All = Errors | Info | Debug }

  public class CoreOptions : IProfilerCoreOptions
  {
    public CoreLogMask? CoreLogMask { get; set; }
    public string CoreTempPath { get; set; }
  }
}

namespace JetBrains.CommandLine.Interop.Profiler
{
  public interface IProfilerCoreOptions { }

  /// <summary>The core options as the command line gives them; this core takes none from it.</summary>
  public sealed class ProfilerCoreOptions : JetBrains.Profiler.Windows.Options.CoreOptions { }
}

namespace JetBrains.Profiler.Options.ProcessFilter
{
  public interface IProcessSpec
  {
    bool Matches(System.Diagnostics.Process process);
  }

  [ImplicitGroupDefinition("<pid>", HelpText = "ID of the profiled process")]
  public sealed class PidProcessSpec : IProcessSpec
  {
    [IntOption(1, "<pid>", IsRequired = true, HelpText = "ID of the profiled process")]
    public readonly int Pid;

    private PidProcessSpec() { }
    public PidProcessSpec(int pid) { Pid = pid; }
    public bool Matches(System.Diagnostics.Process process) => process.Id == Pid;
    public override string ToString() => "PID " + Pid;
  }

  [ImplicitGroupDefinition("<process-name>", HelpText = "Name of the profiled process")]
  public sealed class NameProcessSpec : IProcessSpec
  {
    [StringOption(1, "<process-name>", IsRequired = true, HelpText = "Name of the profiled process")]
    public readonly string Name;

    private NameProcessSpec() { }
    public NameProcessSpec(string name) { Name = name; }
    public bool Matches(System.Diagnostics.Process process) =>
      string.Equals(process.ProcessName, Name, StringComparison.OrdinalIgnoreCase) ||
      string.Equals(process.ProcessName + ".exe", Name, StringComparison.OrdinalIgnoreCase);
    public override string ToString() => "process " + Name;
  }
}
