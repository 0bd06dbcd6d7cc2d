// Stand-in for the profiler core and its host (outside; a plain replacement, not a profiler): JetBrains.ProfilingInstance,
// JetBrains.Profiler (host manager), JetBrains.Profiler.Windows.Impl, .Profile, .Host, .Identities, .Launcher,
// .PostProcessing.PdbSections and .Util. It starts the target process (an assembly under mono or dotnet as the
// runtime says) or watches a running one, records what it can see (command line, threads and their processor
// times, exit code) while collecting, and writes that as a snapshot (JetBrains.Profiler.Snapshot.Storage).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.Lifetimes;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Identities;
using JetBrains.Profiler.Launcher;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Profiler
{
  /// <summary>Hosts the profiler cores.</summary>
  public interface IHostManager
  {
    string Name { get; }
  }
}

namespace JetBrains.Profiler.Windows.Impl
{
  public sealed class WindowsHostManager : IHostManager
  {
    public string Name => "local";
  }
}

namespace JetBrains.Profiler.Launcher
{
  public sealed class LauncherException : Exception
  {
    public LauncherException(string message, Exception inner = null) : base(message, inner) { }
  }
}

namespace JetBrains.Profiler.Identities
{
  public sealed class CoreIdentity
  {
    public CoreIdentity(int processId) { ProcessId = processId; }
    public int ProcessId { get; }
  }

  public sealed class SnapshotIdentity
  {
    public SnapshotIdentity(int processId, int number) { ProcessId = processId; Number = number; }
    public int ProcessId { get; }
    public int Number { get; }
    public string ToLog() => $" pid={ProcessId} snapshot={Number}";
  }
}

namespace JetBrains.Profiler.Host
{
  public enum AlertSeverity { Info, Warning, Error }

  public sealed class AlertEventArgs
  {
    public AlertEventArgs(AlertSeverity severity, string message) { Severity = severity; Message = message; }
    public AlertSeverity Severity { get; }
    public string Message { get; }
  }
}

namespace JetBrains.Profiler.Profile
{
  public sealed class ProfileeProcessInfo
  {
    public ProfileeProcessInfo(int processId, string executable) { ProcessId = processId; Executable = executable; }
    public int ProcessId { get; }
    public string Executable { get; }
  }

  public sealed class SnapshotDoneEventArgs
  {
    public SnapshotDoneEventArgs(FileSystemPath indexFile, SnapshotIdentity identity) { IndexFile = indexFile; SnapshotIdentity = identity; }
    public FileSystemPath IndexFile { get; }
    public SnapshotIdentity SnapshotIdentity { get; }
  }

  public sealed class LogDoneEventArgs
  {
    public LogDoneEventArgs(FileSystemPath logFile, string logSource) { LogFile = logFile; LogSource = logSource; }
    public FileSystemPath LogFile { get; }
    public string LogSource { get; }
  }

  public enum MeasureCoreHostProfileStates { Connected, Collected, ConnectionLost, Disconnected }

  public interface IHostProfile
  {
    ProfileeProcessInfo ProfileeProcessInfo { get; }
  }

  public interface IMeasureCoreHostProfile : IHostProfile
  {
    IProperty<MeasureCoreHostProfileStates> MeasureState { get; }
    /// <summary>Runs a command on the core; false where the core cannot do it now.</summary>
    bool ExecuteCommand(ProfilingInstance.MeasureCoreCommand command);
  }

  public interface IHostProfileSubscription
  {
    ViewableSet<IHostProfile> Connections { get; }
  }
}

namespace JetBrains.Profiler.PostProcessing.PdbSections
{
  /// <summary>Would add PDB sections to the snapshots; this core records no code, so there is nothing to add.</summary>
  public sealed class ProfilingInstancePdbSectionWriter : ProfilingInstance.ICustomProfilingViewer
  {
    public static readonly ProfilingInstancePdbSectionWriter Instance = new ProfilingInstancePdbSectionWriter();
    public void BeforeProfilingStarted(Lifetime profilerLifetime, IHostProfileSubscription hostProfileSubscription) { }
  }
}

namespace JetBrains.Profiler.Util
{
  public static class FileSystemPathHelper
  {
    public static FileSystemPath BuildAbsolutePath(string path) =>
      string.IsNullOrEmpty(path) ? null : FileSystemPath.Parse(Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar)));

    public static FileSystemPath BuildAbsolutePathFromCommandLine(string path) => BuildAbsolutePath(path?.Trim('"', ' ', '\t'));
  }
}

namespace JetBrains.ProfilingInstance
{
  public enum MeasureCoreCommand { Start, Stop, Detach, SaveSnapshot, StopSnapshot, GetSnapshot, GetSnapshotStream, Disconnect }

  public delegate int? ExitCodeGetter(TimeSpan timeout);

  public interface IProfilerResultsHandler
  {
    void OnHostAlert(AlertEventArgs args);
    void OnCoreAlert(AlertEventArgs args, int processId, string executable);
    void OnCoreConnected(CoreIdentity coreIdentity, ProfileeProcessInfo profileeProcessInfo);
    void OnLogDone(LogDoneEventArgs args, ProfileeProcessInfo processInfo);
    void OnSnapshotDone(SnapshotDoneEventArgs args, ProfileeProcessInfo processInfo);
    void OnProfilingFinished(ExitCodeGetter exitCodeGetter);
  }

  public interface IResultsHandlersModifier
  {
    string ModifyMessage(HResults code, string message);
  }

  /// <summary>Replaces the messages of the listed HRESULTs.</summary>
  public abstract class ResultsHandlersModifierBase : IResultsHandlersModifier
  {
    private readonly Dictionary<HResults, string> myMessages;
    protected ResultsHandlersModifierBase(Dictionary<HResults, string> messages) { myMessages = messages; }
    public string ModifyMessage(HResults code, string message) => myMessages.TryGetValue(code, out var m) ? m : message;
  }

  public interface ICustomProfilingViewer
  {
    void BeforeProfilingStarted(Lifetime profilerLifetime, IHostProfileSubscription hostProfileSubscription);
  }

  public interface IMeasureProfilerCommandProcessingListener
  {
    void OnCommandFailure(IMeasureCoreHostProfile core, MeasureCoreCommand command);
  }

  /// <summary>No user interface: the host asks nothing.</summary>
  public sealed class NoHostUI
  {
    public static readonly NoHostUI Instance = new NoHostUI();
  }

  public sealed class CustomSnapshotDirectoriesController
  {
    public CustomSnapshotDirectoriesController(FileSystemPath snapshotsDirectory, FileSystemPath tempSnapshotsDirectory, FileSystemPath logsDirectory, FileSystemPath reserved)
    {
      SnapshotsDirectory = snapshotsDirectory;
      TempSnapshotsDirectory = tempSnapshotsDirectory;
    }

    public FileSystemPath SnapshotsDirectory { get; }
    public FileSystemPath TempSnapshotsDirectory { get; }
  }

  /// <summary>One profiling session: its cores (one per profiled process) and the commands sent to them.</summary>
  public sealed class MeasureProfilingInstance
  {
    private readonly ProfileConfiguration myConfiguration;
    private readonly bool myIsAttach;
    private readonly IProfilerResultsHandler myResults;
    private readonly IResultsHandlersModifier myModifier;
    private readonly CustomSnapshotDirectoriesController myDirectories;
    private readonly IMeasureProfilerCommandProcessingListener[] myListeners;
    private readonly HostProfileSubscription mySubscription = new HostProfileSubscription();
    private readonly ManualResetEvent myFinished = new ManualResetEvent(false);
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly ILogger myLogger = Logger.GetLogger<MeasureProfilingInstance>();
    private readonly string myTempDirectory;
    private readonly Guid mySequenceGuid = Guid.NewGuid();
    private int mySnapshots;

    public MeasureProfilingInstance(ProfileConfiguration configuration, bool isAttach, IHostManager hostManager, NoHostUI ui, IThreading threading,
      IProgressIndicator progress, IProfilerResultsHandler resultsHandler, IResultsHandlersModifier modifier, ICustomProfilingViewer pdbWriter,
      CustomSnapshotDirectoriesController directories, params ICustomProfilingViewer[] viewers)
    {
      myConfiguration = configuration;
      myIsAttach = isAttach;
      myResults = resultsHandler;
      myModifier = modifier;
      myDirectories = directories;
      myListeners = viewers.OfType<IMeasureProfilerCommandProcessingListener>().ToArray();
      var coreOptions = configuration.CoreOptions as CoreOptions;
      myTempDirectory = coreOptions?.CoreTempPath ?? Path.GetTempPath();
      foreach (var viewer in new[] {pdbWriter}.Concat(viewers))
        viewer.BeforeProfilingStarted(myLifetime.Lifetime, mySubscription);

      var process = isAttach ? FindProcess((AttachArgument) configuration.Argument) : StartProcess((StandaloneArgument) configuration.Argument);
      var core = new MeasureCore(this, process, !isAttach, isAttach ? configuration.Argument.ToString() : ((StandaloneArgument) configuration.Argument).Executable.FullPath);
      mySubscription.Connections.Add(core);
      myResults.OnCoreConnected(new CoreIdentity(process.Id), core.ProfileeProcessInfo);
      if (coreOptions?.CoreLogMask is CoreLogMask mask && mask != CoreLogMask.None)
        core.Log("Core log of " + core.ProfileeProcessInfo.Executable + " (pid " + process.Id + "), mask " + mask);
      if (configuration.CollectDataFromStart && !configuration.ControlledByApi)
        ExecuteOrQueueCoreCommand(MeasureCoreCommand.Start);
      core.Watch();
    }

    private Process StartProcess(StandaloneArgument argument)
    {
      var executable = argument.Executable.FullPath;
      var arguments = argument.Arguments ?? "";
      var isAssembly = executable.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || executable.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
      if (isAssembly && (argument.Runtime == "Mono" || argument.Runtime == "NetCore"))
      {
        arguments = CommandLineUtil.QuoteIfNeeded(executable) + (arguments.Length > 0 ? " " + arguments : "");
        executable = argument.Runtime == "Mono" ? "mono" : "dotnet";
      }
      var info = new ProcessStartInfo(executable, arguments) {UseShellExecute = false};
      if (argument.WorkingDirectory != null && !argument.WorkingDirectory.IsEmpty)
        info.WorkingDirectory = argument.WorkingDirectory.FullPath;
      try
      {
        return Process.Start(info);
      }
      catch (Exception e)
      {
        throw new LauncherException("Unable to start " + CommandLineUtil.QuoteIfNeeded(argument.Executable.FullPath) + ": " + e.Message, e);
      }
    }

    private static Process FindProcess(AttachArgument argument)
    {
      var matching = Process.GetProcesses().Where(p =>
      {
        try { return p.Id != Process.GetCurrentProcess().Id && argument.Process.Matches(p); }
        catch (Exception) { return false; }
      }).ToList();
      if (matching.Count == 0) throw new LauncherException("No running process matches " + argument.Process);
      if (matching.Count > 1) throw new LauncherException("Several processes match " + argument.Process + ": " + string.Join(", ", matching.Select(p => p.Id)) + ". Specify the PID");
      return matching[0];
    }

    public bool WaitForProfilingFinished(TimeSpan timeout) =>
      timeout == TimeSpan.MaxValue || timeout.TotalMilliseconds > int.MaxValue ? myFinished.WaitOne() : myFinished.WaitOne(timeout);

    public void ExecuteOrQueueCoreCommand(MeasureCoreCommand command)
    {
      foreach (var core in mySubscription.Connections.Items.OfType<MeasureCore>())
        if (!core.ExecuteCommand(command))
          foreach (var listener in myListeners)
            listener.OnCommandFailure(core, command);
    }

    public void DetachAllCores(bool waitForSnapshots)
    {
      foreach (var core in mySubscription.Connections.Items.OfType<MeasureCore>()) core.End(false);
    }

    public void KillAllCores()
    {
      foreach (var core in mySubscription.Connections.Items.OfType<MeasureCore>()) core.End(true);
    }

    private void OnCoreEnded(MeasureCore core)
    {
      mySubscription.Connections.Remove(core);
      if (mySubscription.Connections.Items.Length > 0) return;
      myResults.OnProfilingFinished(timeout => core.GetExitCode(timeout));
      myLifetime.Terminate();
      myFinished.Set();
    }

    private sealed class HostProfileSubscription : IHostProfileSubscription
    {
      public ViewableSet<IHostProfile> Connections { get; } = new ViewableSet<IHostProfile>();
    }

    /// <summary>The connection to one process: its state, what was observed while collecting, its snapshots.</summary>
    private sealed class MeasureCore : IMeasureCoreHostProfile
    {
      private readonly MeasureProfilingInstance myInstance;
      private readonly Process myProcess;
      private readonly bool myStarted;
      private readonly object myLock = new object();
      private readonly Dictionary<int, TimeSpan> myThreadTimes = new Dictionary<int, TimeSpan>();
      private readonly Dictionary<int, TimeSpan> myThreadBase = new Dictionary<int, TimeSpan>();
      private readonly Stopwatch myCollecting = new Stopwatch();
      private bool myEnded;

      public MeasureCore(MeasureProfilingInstance instance, Process process, bool started, string fallbackExecutable)
      {
        myInstance = instance;
        myProcess = process;
        myStarted = started;
        string executable;
        try { executable = process.MainModule?.FileName ?? process.ProcessName; }
        catch (Exception) { executable = fallbackExecutable; }
        ProfileeProcessInfo = new ProfileeProcessInfo(process.Id, executable);
      }

      public ProfileeProcessInfo ProfileeProcessInfo { get; }
      public IProperty<MeasureCoreHostProfileStates> MeasureState { get; } = new Property<MeasureCoreHostProfileStates>("MeasureState", MeasureCoreHostProfileStates.Connected);

      private bool IsCollecting => MeasureState.Value == MeasureCoreHostProfileStates.Collected;

      public void Watch() => new Thread(() =>
      {
        while (!myProcess.WaitForExit(20))
          lock (myLock)
            if (IsCollecting) Sample();
        lock (myLock)
        {
          if (myEnded) return;
          if (IsCollecting || myThreadTimes.Count > 0) SaveSnapshot();
          myEnded = true;
        }
        myInstance.OnCoreEnded(this);
      }) {IsBackground = true, Name = "Core " + myProcess.Id}.Start();

      /// <summary>Reads the threads' processor times (/proc on Linux), counted from the start of collecting.</summary>
      private void Sample()
      {
        foreach (var (id, time) in ThreadTimes())
          myThreadTimes[id] = time - (myThreadBase.TryGetValue(id, out var start) ? start : TimeSpan.Zero);
      }

      private IEnumerable<(int, TimeSpan)> ThreadTimes()
      {
        try { return ReadThreadTimes(); }
        catch (Exception) { return new (int, TimeSpan)[0]; }
      }

      private IEnumerable<(int, TimeSpan)> ReadThreadTimes()
      {
        var tasks = "/proc/" + myProcess.Id + "/task";
        if (!Directory.Exists(tasks))
        {
          myProcess.Refresh();
          return myProcess.Threads.Cast<ProcessThread>().Select(t => (t.Id, t.TotalProcessorTime)).ToList();
        }
        return Directory.GetDirectories(tasks).Select(d =>
        {
          var stat = File.ReadAllText(d + "/stat");
          var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
          return (int.Parse(Path.GetFileName(d)), TimeSpan.FromMilliseconds((long.Parse(fields[11]) + long.Parse(fields[12])) * 10));
        }).ToList();
      }

      public bool ExecuteCommand(MeasureCoreCommand command)
      {
        lock (myLock)
        {
          if (myEnded) return false;
          switch (command)
          {
            case MeasureCoreCommand.Start:
              if (IsCollecting) return false;
              myCollecting.Start();
              MeasureState.Value = MeasureCoreHostProfileStates.Collected;
              foreach (var (id, time) in ThreadTimes()) myThreadBase[id] = time;
              return true;
            case MeasureCoreCommand.Stop:
              if (!IsCollecting && myThreadTimes.Count == 0) return false;
              Reset();
              return true;
            case MeasureCoreCommand.SaveSnapshot:
            case MeasureCoreCommand.StopSnapshot:
            case MeasureCoreCommand.GetSnapshot:
            case MeasureCoreCommand.GetSnapshotStream:
              if (!IsCollecting && myThreadTimes.Count == 0) return false;
              Sample();
              SaveSnapshot();
              return true;
            case MeasureCoreCommand.Detach:
            case MeasureCoreCommand.Disconnect:
              break;
            default:
              return false;
          }
        }
        End(myStarted && command == MeasureCoreCommand.Disconnect);
        return true;
      }

      private void Reset()
      {
        myThreadTimes.Clear();
        myThreadBase.Clear();
        myCollecting.Reset();
        MeasureState.Value = MeasureCoreHostProfileStates.ConnectionLost;
      }

      private void SaveSnapshot()
      {
        var number = Interlocked.Increment(ref myInstance.mySnapshots);
        var directory = myInstance.myDirectories?.TempSnapshotsDirectory?.FullPath ?? myInstance.myTempDirectory;
        var file = FileSystemPath.Parse(Path.Combine(directory, "core-" + myProcess.Id + "-" + number + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".dtp"));
        var snapshot = new SnapshotData
        {
          ProcessId = myProcess.Id,
          Executable = ProfileeProcessInfo.Executable,
          ProfilingType = myInstance.myConfiguration.ProfilingType.ToString(),
          CollectedMilliseconds = myCollecting.ElapsedMilliseconds,
          ExitCode = GetExitCode(TimeSpan.Zero),
          Threads = myThreadTimes.Select(t => new SnapshotData.Thread(t.Key, (long) t.Value.TotalMilliseconds)).ToList(),
          SequenceGuid = myInstance.mySequenceGuid
        };
        if (myInstance.myConfiguration.Argument is StandaloneArgument standalone)
        {
          snapshot.CommandLine = CommandLineUtil.QuoteIfNeeded(standalone.Executable.FullPath) + (string.IsNullOrEmpty(standalone.Arguments) ? "" : " " + standalone.Arguments);
          snapshot.WorkingDirectory = standalone.WorkingDirectory == null || standalone.WorkingDirectory.IsEmpty ? Environment.CurrentDirectory : standalone.WorkingDirectory.FullPath;
        }
        try
        {
          SnapshotWriter.Write(file, snapshot);
        }
        catch (Exception e)
        {
          myInstance.myResults.OnCoreAlert(new AlertEventArgs(AlertSeverity.Error, myInstance.myModifier.ModifyMessage(HResults.E_FAIL, "Cannot write the snapshot: " + e.Message)), myProcess.Id, ProfileeProcessInfo.Executable);
          return;
        }
        Reset();
        myInstance.myResults.OnSnapshotDone(new SnapshotDoneEventArgs(file, new SnapshotIdentity(myProcess.Id, number)), ProfileeProcessInfo);
      }

      public void Log(string text)
      {
        var log = FileSystemPath.Parse(Path.Combine(myInstance.myTempDirectory, "core-" + myProcess.Id + ".log"));
        File.WriteAllText(log.FullPath, text + Environment.NewLine);
        myInstance.myResults.OnLogDone(new LogDoneEventArgs(log, "core"), ProfileeProcessInfo);
      }

      /// <summary>Ends the connection: kills the started process, or leaves it running.</summary>
      public void End(bool kill)
      {
        lock (myLock)
        {
          if (myEnded) return;
          myEnded = true;
          MeasureState.Value = MeasureCoreHostProfileStates.Disconnected;
        }
        if (kill)
          try { myProcess.Kill(); myProcess.WaitForExit(5000); }
          catch (Exception) { }
        myInstance.OnCoreEnded(this);
      }

      public int? GetExitCode(TimeSpan timeout) => myStarted && myProcess.WaitForExit((int) timeout.TotalMilliseconds) ? myProcess.ExitCode : (int?) null;
    }
  }
}
