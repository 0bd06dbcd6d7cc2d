// Stand-in for the profiler's configurator and external launcher (JetBrains.Profiler.Configurator,
// JetBrains.Profiler.ExternalLauncher, JetBrains.Profiler.Host.Configuration): a Windows Forms dialog where the user
// gives the executable, its arguments and working directory, and a launcher that runs the console profiler on that
// configuration and reports the snapshot it saves when the run ends.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.Profiler.ExternalLauncher.ServerDone;
using JetBrains.Profiler.Host.Configuration;
using JetBrains.Profiler.Host.Configuration.Options;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Profiler.Host.Configuration.Options
{
  public enum ReprofileDisableReason { None }

  public class HostOptions
  {
    public ReprofileDisableReason ReprofileDisableReason { get; set; }
  }
}

namespace JetBrains.Profiler.Host.Configuration
{
  /// <summary>What a run profiles: an executable started with its arguments in its working directory.</summary>
  public class ProfileConfiguration
  {
    public string Executable { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
    public string ProfilingType { get; set; }
    public HostOptions HostOptions { get; set; } = new HostOptions();
    /// <summary>The newer form: the host it runs on, what it starts (the executable and working directory above) and how it measures.</summary>
    public Windows.HostParameters.LocalHostParameters HostParameters { get; set; }
    public Windows.Argument.StandaloneArgument Argument { set { Executable = value.FileName; WorkingDirectory = value.WorkingDirectory; } }
    public Windows.Info.PerformanceInfo Info { get; set; }
  }
}

namespace JetBrains.Profiler.Windows.HostParameters
{
  /// <summary>A run on this machine.</summary>
  public class LocalHostParameters { }
}

namespace JetBrains.Profiler.Windows.Argument
{
  public class StandaloneArgument
  {
    public string FileName { get; set; }
    public string WorkingDirectory { get; set; }
  }
}

namespace JetBrains.Profiler.Windows.Info
{
  public enum MeasureType { Wall }
  public enum MeterKind { Sample }

  /// <summary>How a performance run measures.</summary>
  public class PerformanceInfo
  {
    public MeasureType MeasureType { get; set; }
    public MeterKind MeterKind { get; set; }
    public bool EnableJitInlining { get; set; }
    public bool PrecisionMode { get; set; }
    public bool ReuseSameNameThreads { get; set; }
    public bool StartImmediately { get; set; }
  }
}

namespace JetBrains.Profiler.Configurator
{
  /// <summary>A kind of application to profile.</summary>
  public sealed class ProfileGroup
  {
    public static readonly ProfileGroup Standalone = new ProfileGroup("Standalone application");
    private ProfileGroup(string name) { Name = name; }
    public string Name { get; private set; }
  }

  public interface INamingProvider
  {
    string Title { get; }
  }

  public interface IBehaviorProvider
  {
    string ProfilingType { get; }
  }

  public interface IConfigurator
  {
    ProfileGroup SelectApplicationType(string title, INamingProvider namingProvider);
    /// <summary>Asks for a configuration of the group, filled from the template where one is given; null if cancelled.</summary>
    ProfileConfiguration NewConfiguration(string title, ProfileGroup group, ProfileConfiguration template, INamingProvider namingProvider, IBehaviorProvider behaviorProvider);
  }

  [ShellComponent]
  public class Configurator : IConfigurator
  {
    private readonly IUIApplication myApplication;

    public Configurator(IUIApplication application) { myApplication = application; }

    /// <summary>Standalone applications are the one kind there is: nothing to ask.</summary>
    public ProfileGroup SelectApplicationType(string title, INamingProvider namingProvider) { return ProfileGroup.Standalone; }

    public ProfileConfiguration NewConfiguration(string title, ProfileGroup group, ProfileConfiguration template, INamingProvider namingProvider, IBehaviorProvider behaviorProvider)
    {
      using (var form = new Form {Text = string.IsNullOrEmpty(title) ? namingProvider.Title : title, Name = "Configurator", FormBorderStyle = FormBorderStyle.FixedDialog,
        StartPosition = FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(420, 150)})
      {
        var fields = new[] {"Executable", "Arguments", "WorkingDirectory"};
        var values = new[] {template?.Executable, template?.Arguments, template?.WorkingDirectory};
        var boxes = new TextBox[fields.Length];
        for (var i = 0; i < fields.Length; i++)
        {
          form.Controls.Add(new Label {Text = i == 2 ? "Working directory" : fields[i], Left = 10, Top = 14 + 30 * i, Width = 110});
          form.Controls.Add(boxes[i] = new TextBox {Name = fields[i], Text = values[i], Left = 120, Top = 10 + 30 * i, Width = 290});
        }
        var ok = new Button {Text = "Run", DialogResult = DialogResult.OK, Left = 250, Top = 110};
        var cancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 335, Top = 110};
        form.Controls.Add(ok);
        form.Controls.Add(cancel);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        if (form.ShowDialog(myApplication.MainWindow) != DialogResult.OK || boxes[0].Text.Trim().Length == 0) return null;
        return new ProfileConfiguration
        {
          Executable = boxes[0].Text.Trim(), Arguments = boxes[1].Text, WorkingDirectory = boxes[2].Text.Trim(),
          ProfilingType = template?.ProfilingType ?? behaviorProvider.ProfilingType
        };
      }
    }
  }
}

namespace JetBrains.Profiler.ExternalLauncher
{
  /// <summary>The snapshot a run saved.</summary>
  public sealed class SnapshotDoneEventArgs
  {
    public SnapshotDoneEventArgs(FileSystemPath indexFile) { IndexFile = indexFile; }
    public FileSystemPath IndexFile { get; private set; }
  }

  /// <summary>A run's snapshot, handed to the viewer that is to open it.</summary>
  public sealed class SnapShotDoneArgs
  {
    private readonly IServerDoneStrategy myStrategy;
    private readonly SnapshotDoneEventArgs mySnapshot;

    public SnapShotDoneArgs(IServerDoneStrategy strategy, SnapshotDoneEventArgs snapshot) { myStrategy = strategy; mySnapshot = snapshot; }

    /// <summary>The snapshot, where this viewer (showing the snapshot of that sequence, none if empty) is to open it; else the
    /// strategy opens it elsewhere and this is null.</summary>
    public SnapshotDoneEventArgs TryGet(Guid currentSequenceGuid) { return myStrategy.OpensHere(currentSequenceGuid, mySnapshot) ? mySnapshot : null; }
  }

  public interface IExternalLauncherStrategy
  {
    IServerDoneStrategy Strategy { get; }
  }

  public interface IExternalLauncher
  {
    Signal<SnapShotDoneArgs> SnapShotDone { get; }
    void Launch(ProfileConfiguration configuration);
  }

  /// <summary>Runs the launcher the strategy names (the console profiler) on the configuration, saving to a temporary
  /// snapshot file, and raises SnapShotDone with it when the run ends.</summary>
  [ShellComponent]
  public class ExternalLauncher : IExternalLauncher
  {
    private readonly IExternalLauncherStrategy myStrategy;

    public ExternalLauncher(IExternalLauncherStrategy strategy) { myStrategy = strategy; }

    public Signal<SnapShotDoneArgs> SnapShotDone { get; } = new Signal<SnapShotDoneArgs>();

    public void Launch(ProfileConfiguration configuration)
    {
      var strategy = myStrategy.Strategy;
      var snapshot = Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N") + ".dtp");
      var arguments = "start --framework=Mono --profiling-type=" + configuration.ProfilingType + " --save-to=" + Quote(snapshot)
                      + (string.IsNullOrEmpty(configuration.WorkingDirectory) ? "" : " --work-dir=" + Quote(configuration.WorkingDirectory))
                      + " -- " + Quote(configuration.Executable) + " " + configuration.Arguments;
      var process = new Process {StartInfo = ServerDoneStrategy.StartInfo(strategy.LauncherFileName, arguments), EnableRaisingEvents = true};
      process.Exited += (sender, e) =>
      {
        Logger.LogMessage(LoggingLevel.INFO, "Run of " + configuration.Executable + " ended with " + process.ExitCode);
        if (File.Exists(snapshot)) SnapShotDone.Fire(new SnapShotDoneArgs(strategy, new SnapshotDoneEventArgs(FileSystemPath.Parse(snapshot))));
      };
      process.Start();
    }

    internal static string Quote(string text) { return text.IndexOf(' ') < 0 && text.Length > 0 ? text : "\"" + text + "\""; }
  }
}

namespace JetBrains.Profiler.ExternalLauncher.ServerDone
{
  /// <summary>Decides where a finished run's snapshot opens.</summary>
  public interface IServerDoneStrategy
  {
    string LauncherFileName { get; }
    bool OpensHere(Guid currentSequenceGuid, SnapshotDoneEventArgs snapshot);
  }

  public static class ServerDoneStrategy
  {
    /// <summary>Runs an assembly: under mono where the program runs under mono.</summary>
    public static ProcessStartInfo StartInfo(string assembly, string arguments)
    {
      var mono = Type.GetType("Mono.Runtime") != null;
      return new ProcessStartInfo(mono ? "mono" : assembly, mono ? ExternalLauncher.Quote(assembly) + " " + arguments : arguments) {UseShellExecute = false};
    }
  }

  /// <summary>A viewer holding no snapshot opens the run's snapshot itself; one holding a snapshot starts another viewer
  /// on it, as temporary where asked.</summary>
  public sealed class OpenUiServerDoneStrategy : IServerDoneStrategy
  {
    private readonly Lifetime myLifetime;
    private readonly string myViewerPath;
    private readonly bool myOpenAsTemporary;

    public OpenUiServerDoneStrategy(Lifetime lifetime, IThreading threading, UIApplication application, string monikerName, string viewerPath,
                                    string launcherFileName, bool openAsTemporary)
    {
      myLifetime = lifetime;
      myViewerPath = viewerPath;
      LauncherFileName = launcherFileName;
      myOpenAsTemporary = openAsTemporary;
    }

    public string LauncherFileName { get; private set; }

    public bool OpensHere(Guid currentSequenceGuid, SnapshotDoneEventArgs snapshot)
    {
      if (currentSequenceGuid == Guid.Empty) return true;
      if (!myLifetime.IsTerminated)
        Process.Start(ServerDoneStrategy.StartInfo(myViewerPath, (myOpenAsTemporary ? "/temporary " : "") + ExternalLauncher.Quote(snapshot.IndexFile.FullPath)));
      return false;
    }
  }
}
