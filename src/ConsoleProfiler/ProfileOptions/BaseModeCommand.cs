/*
 * Holds the options shared by command modes: where snapshots are saved, whether an existing
 * snapshot file may be replaced, the session time limit, whether to pass through the profiled
 * application's exit code, and whether to skip the update check. Every field is readonly and
 * exposed only through a getter. The protected constructor sets four of them. The parameterless
 * one leaves every field at its default.
 */
using System;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
  public abstract class BaseModeCommand : IBaseMode
  {
    /// <summary>
    /// With the default ".", DoneStrategy gets a path that normally resolves to an existing
    /// directory, so it generates the snapshot file name itself.
    /// </summary>
    [OptionOrder(3000)]
    [StringOption("save-to", DefaultValue = ".", HelpText = "Path to the directory (or file) where performance snapshots must be saved. If not specified, snapshots are saved to the current directory. Note that a snapshot consists of multiple files: *.dtp, *.dtp.0000, *.dtp.0001, and so on.")]
    private readonly string myStoreSnapshotLocation;

    [OptionOrder(3000)]
    [BoolOption("overwrite", HelpText = "Overwrite the snapshot file if it exists")]
    private readonly bool myOverwrite;

    /// <summary>
    /// Stored as a plain TimeSpan, so "no timeout given" is represented as TimeSpan.Zero rather
    /// than null.
    /// </summary>
    [OptionOrder(3000)]
    [TimeSpanOption("timeout", HelpText = "Max profiling session time; once the session ends, the profiler automatically takes a performance snapshot")]
    private readonly TimeSpan myTakeSnapshotTimeout;

    [OptionOrder(3000)]
    [BoolOption("propagate-exit-code", HelpText = "Return exit code of the profiled application. Otherwise, the profiler returns its own exit codes: ${ExitCode.Success} for success and ${ExitCode.Failure} for failure. Note that if profiling fails, the profiler returns ${ExitCode.Failure} even if ${FormattedKey} was specified")]
    private readonly bool myTransparentExitCodeOption;

    [OptionOrder(3000)]
    [BoolOption("no-check-for-updates", Alias = "no-updates", HelpText = "Disable checking for updates")]
    private readonly bool myNoCheckForUpdates;

    /// <summary>
    /// Leaves the location null, every flag false and the timeout at zero.
    /// </summary>
    protected BaseModeCommand()
    {
    }

    protected BaseModeCommand(
      string storeSnapshotLocation, TimeSpan? takeSnapshotTimeout, bool transparentExitCodeOption,
      bool noCheckForUpdates)
    {
      myStoreSnapshotLocation = storeSnapshotLocation;
      // A null timeout becomes TimeSpan.Zero, so the property never has to expose a nullable
      // value.
      myTakeSnapshotTimeout = takeSnapshotTimeout ?? TimeSpan.Zero;
      myTransparentExitCodeOption = transparentExitCodeOption;
      myNoCheckForUpdates = noCheckForUpdates;
    }

    public TimeSpan TakeSnapshotTimeout
    {
      get
      {
        return myTakeSnapshotTimeout;
      }
    }

    public bool TransparentExitCodeOption
    {
      get
      {
        return myTransparentExitCodeOption;
      }
    }

    public string StoreSnapshotLocation
    {
      get
      {
        return myStoreSnapshotLocation;
      }
    }

    /// <summary>
    /// The protected constructor never assigns myOverwrite, so instances built through it report
    /// false here.
    /// </summary>
    public bool Overwrite
    {
      get
      {
        return myOverwrite;
      }
    }

    public bool NoCheckForUpdates
    {
      get
      {
        return myNoCheckForUpdates;
      }
    }
  }
}
