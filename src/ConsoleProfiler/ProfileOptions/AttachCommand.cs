/*
 * Describes the attach command: the running process to profile, by PID or by name, and the
 * profiling type, on top of the shared options its base commands hold. The PID constructor always
 * builds a PidProcessSpec, while the parameterless one leaves both fields null. RunApplication
 * treats a null ProcessSpec as a request to list running processes instead of attaching.
 * GetExamples builds its sample through the PID constructor.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.Profiler.Options.ProcessFilter;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
  [CommandDefinition("attach", HelpText = "Attach profiler to a running .NET process")]

  public sealed class AttachCommand : DefaultModeCommand, IAttachCommand
  {
    /// <summary>
    /// 2999 places this option just before the 3000 used by every option in BaseModeCommand, while
    /// the process spec uses 0.
    /// </summary>
    [OptionOrder(2999)]
    [ExplicitGroup(
      "<profiling-type>",
      "profiling-type",
      typeof(TimelineProfileTypeOptionsAttach),
      typeof(SamplingProfileTypeOptionsAttach),
      HelpText = "Profiling type. If not specified, the 'Sampling' type is used\nDepending on ${FormattedKey}, you can specify additional parameters:")]
    private readonly IProfileTypeOptionsAttach myProfileType;

    /// <summary>
    /// Not required, so this field can stay null; RunApplication checks for that and prints the
    /// process list instead of profiling.
    /// </summary>
    [OptionOrder(0)]
    [ImplicitGroup(
      "process-spec",
      typeof(PidProcessSpec),
      typeof(NameProcessSpec),
      IsRequired = false,
      HelpText =
        "The specification of the profiled process. To view the list of available processes, do not specify [process-spec]")]
    private readonly IProcessSpec myProcessSpec;

    public AttachCommand()
    {
    }

    public AttachCommand(
      string storeSnapshotLocation, IProfileTypeOptionsAttach profileType, int pid, 
      bool useApi = false, 
      TimeSpan? takeSnapshotTimeout = null, bool transparentExitCodeOption = false, bool noCheckForUpdates = false
      ) : base(takeSnapshotTimeout, transparentExitCodeOption, storeSnapshotLocation, useApi, noCheckForUpdates)
    {
      myProfileType = profileType;
      // This constructor always produces a PID spec; NameProcessSpec appears only in the group
      // attribute above.
      myProcessSpec = new PidProcessSpec(pid);
    }

    public override IProfileTypeOptions ProfileTypeOption
    {
      // Returned as the base IProfileTypeOptions, so callers that need the attach-specific type
      // must cast.
      get { return myProfileType; }
    }

    public IProcessSpec ProcessSpec
    {
      get { return myProcessSpec; }
    }

    [UsageExamples]
    public static IEnumerable<UsageExample> GetExamples()
    {
      // The sample leaves useApi, transparentExitCodeOption and noCheckForUpdates at their false
      // defaults, so only the save location, profiling type, PID and 30-second timeout take
      // effect.
      yield return new UsageExample(
        sample: new AttachCommand(
          storeSnapshotLocation: @"snapshot.dtp",
          profileType: new SamplingProfileTypeOptionsAttach(), pid: 1234,
          takeSnapshotTimeout: TimeSpan.FromSeconds(30)
          ),
        description:
          "Profile an already running application with PID=1234 using the default 'Sampling' mode; save a snapshot to the 'snapshot.dtp' file in the current directory on process exit. If the process does not" +
          " finish in 30 seconds, take a snapshot and detach:");
    }
  }
}
