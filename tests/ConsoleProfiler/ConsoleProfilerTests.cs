/*
 * Exercises the console profiler's command-line program end to end: help text, parsing of new- and
 * old-style command lines into commands and configurations, error reporting, snapshot file naming,
 * and real runs against small shell scripts or `sleep` processes. Each test gets its own temporary
 * directory, created by the field initialiser and removed in Dispose, which xUnit calls after each
 * test. Most tests go through Run, which calls the program's entry logic in-process with console
 * output captured, so both the exit code and the printed text can be checked. Script writes the
 * executable target into that directory. The Ctrl+C test alone runs the profiler as a separate
 * Mono process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using JetBrains.dotTrace.ConsoleProfiler;
using JetBrains.dotTrace.ConsoleProfiler.Profiler;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.DeprecatedOptions;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.CLI;
using Xunit;

namespace Tests.ConsoleProfiler
{
  public class ConsoleProfilerTests : IDisposable
  {
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own GUID-named directory
    /// and snapshot, script and log paths never collide.
    /// </summary>
    private readonly string myDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cp-tests-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// The delete is recursive, so nested directories a test made, such as "new", "logs" and
    /// "temp", go too.
    /// </summary>
    public void Dispose() => Directory.Delete(myDir, true);

    /// <summary>
    /// Returns the exit code paired with everything printed to Console.Out during the call.
    /// Console.Out is process-wide, so the previous writer is restored in finally even when
    /// MainImpl throws.
    /// </summary>
    private static (int, string) Run(params string[] args)
    {
      var output = new StringWriter();
      var old = Console.Out;
      Console.SetOut(output);
      try { return (ProfilerProgram.MainImpl(args), output.ToString()); }
      finally { Console.SetOut(old); }
    }

    /// <summary>
    /// Every call overwrites the same app.sh. chmod is waited for so that the file is executable
    /// before the profiler tries to start it.
    /// </summary>
    private string Script(string body)
    {
      var path = Path.Combine(myDir, "app.sh");
      File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
      System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
      return path;
    }

    [Fact]
    public void HelpOfAppAndOfStart()
    {
      // "--help" must list the attach command and the backward-compatible syntax, but not the
      // xmlfile form.
      var (code, app) = Run("--help");
      Assert.Equal(ExitCode.Success, code);
      Assert.Contains("attach", app);
      Assert.Contains("Old (backward compatible)", app);
      Assert.DoesNotContain("xmlfile", app); // Windows only

      // "help start" prints the start command's usage: the framework choices, an example line and
      // the exit codes. It must not list use-safer-sampling.
      var (_, start) = Run("help", "start");
      Assert.Contains("--framework=<NetCore|Mono>", start);
      Assert.Contains("--save-to=snapshot.dtp /usr/bin/dotnet ./MyNetCoreApp.dll", start);
      Assert.Contains("-1 = Failure", start);
      Assert.DoesNotContain("use-safer-sampling", start);
    }

    [Fact]
    public void NewStyleStartBuildsItsConfiguration()
    {
      // Parses only, nothing runs. "1m30s" combines units into 90 seconds, everything after "--"
      // is the target command line, and with no --save-to the snapshot location defaults to ".".
      var result = CommandLineMapper.Parse(typeof(DotTraceProfileOptions), new[]
        {"start", "--framework=Mono", "--profiling-type=Tracing", "--timeout=1m30s", "--profile-child", "--", "/bin/sh", "-x", "a b"});
      Assert.True(result.Success, string.Join("; ", result.Errors));
      var command = (StartCommand) ((DotTraceProfileOptions) result.Options).Command;
      Assert.Equal(TimeSpan.FromSeconds(90), command.TakeSnapshotTimeout);
      Assert.Equal(".", command.StoreSnapshotLocation);
      var config = new ConfigurationBuilder().BuildConfigurationFromCommands(command);
      var argument = (StandaloneArgument) config.Argument;
      Assert.Equal(ProfilingType.Tracing, config.ProfilingType);
      Assert.Equal("/bin/sh", argument.Executable.FullPath);
      // The target's arguments are joined back into one string, quoting the one that contains a
      // space: ["-x", "a b"] becomes -x "a b".
      Assert.Equal("-x \"a b\"", argument.Arguments);
      // --profile-child given without a mask maps to "*".
      Assert.Equal("*", argument.ProfileChildProcessesMask);
      Assert.Equal("Mono", argument.Runtime);
    }

    [Fact]
    public void OldStyleAttachAndXmlFile()
    {
      // Old syntax: underscores in option names, a bare --timeout number read as seconds (5 gives
      // 5 s), and the snapshot path as a positional argument. --pid makes it an attach command.
      var result = CommandLineMapper.Parse(typeof(DeprecatedDotTraceProfileOptions), new[] {"--pid=42", "--profiling_type=Timeline", "--timeout=5", "out.dtp"});
      Assert.True(result.Success, string.Join("; ", result.Errors));
      var attach = (AttachCommand) ((DeprecatedDotTraceProfileOptions) result.Options).Command;
      Assert.Equal("out.dtp", attach.StoreSnapshotLocation);
      Assert.Equal(TimeSpan.FromSeconds(5), attach.TakeSnapshotTimeout);
      Assert.IsType<TimelineProfileTypeOptionsAttach>(attach.ProfileTypeOption);

      var xml = Path.Combine(myDir, "config.xml");
      // An XML file as the first positional argument yields an XmlFileCommand. The profiling type
      // and the attach target then come from the file, not from options.
      File.WriteAllText(xml, "<ProfileConfiguration><ProfilingType>LineByLine</ProfilingType><Attach Pid=\"42\"/></ProfileConfiguration>");
      result = CommandLineMapper.Parse(typeof(DeprecatedDotTraceProfileOptions), new[] {xml, "out.dtp"});
      var xmlCommand = (XmlFileCommand) ((DeprecatedDotTraceProfileOptions) result.Options).Command;
      var config = new ConfigurationBuilder().BuildConfigurationFromXml(xmlCommand.ConfigPath);
      Assert.Equal(ProfilingType.LineByLine, config.ProfilingType);
      Assert.IsType<AttachArgument>(config.Argument);
    }

    [Fact]
    public void WrongCommandLinesFail()
    {
      // Both the invalid --framework value and the unknown option appear in the output of a single
      // run, so one error does not hide the next.
      var (code, output) = Run("start", "--framework=Java", "--bogus", "/bin/true");
      Assert.Equal(ExitCode.Failure, code);
      Assert.Contains("Invalid value of --framework 'Java'", output);
      Assert.Contains("Unknown option: --bogus", output);

      (code, output) = Run("start", "--framework=Mono", "--work-dir=" + Path.Combine(myDir, "none"), "/bin/true");
      Assert.Equal(ExitCode.Failure, code);
      Assert.Contains("does not exist", output);
      // An unknown help topic returns Failure as well.
      Assert.Equal(ExitCode.Failure, Run("help", "no-such-topic").Item1);
    }

    [Fact]
    public void DoneStrategyChecksTheTarget()
    {
      var existing = Path.Combine(myDir, "s.dtp");
      File.WriteAllText(existing, "");
      // Without overwrite, the constructor rejects a target that already exists and one whose
      // directory is missing, each with its own message.
      var e = Assert.Throws<ArgumentException>(() => new DoneStrategy(existing, null, ".dtp", false));
      Assert.Equal("The file " + existing + " already exists", e.Message);
      e = Assert.Throws<ArgumentException>(() => new DoneStrategy(Path.Combine(myDir, "none", "s.dtp"), null, ".dtp", false));
      Assert.Contains("doesn't exist", e.Message);

      // With overwrite the existing path is accepted. The second GenerateNewSnapshotPath call
      // returns the name with "-2" before the extension.
      var strategy = new DoneStrategy(existing, null, ".dtp", true);
      strategy.GenerateNewSnapshotPath();
      Assert.Equal(Path.Combine(myDir, "s-2.dtp"), strategy.GenerateNewSnapshotPath().FullPath);
    }

    [Fact]
    public void StartProfilesAProgramAndPropagatesItsExitCode()
    {
      var snapshot = Path.Combine(myDir, "run.dtp");
      // --propagate-exit-code makes the profiler return the script's exit code, 3, instead of its
      // own. --service-output=on prints service messages such as snapshot-saved.
      var (code, output) = Run("start", "--framework=NetCore", "--save-to=" + snapshot, "--propagate-exit-code", "--service-output=on", Script("exit 3"));
      Assert.Equal(3, code);
      Assert.Contains("##dotTrace[\"snapshot-saved\"", output);
      Assert.Contains("Collected snapshot: " + snapshot, output);
      Assert.StartsWith("DTPF 2\n", File.ReadAllText(snapshot));
      // No --work-dir was given, so the target ran in the test process's current directory, and
      // the snapshot records that path.
      Assert.Contains("WorkingDirectory=" + Environment.CurrentDirectory + "\n", File.ReadAllText(snapshot));

      (code, output) = Run("start", "--framework=NetCore", "--save-to=" + snapshot, "--overwrite", Script("exit 3"));
      Assert.True(code == ExitCode.Success, output);
    }

    [Fact]
    public void ServiceCommandsFromAFileAndTimeout()
    {
      var input = Path.Combine(myDir, "messages.svc");
      // Service commands are read in order. get-snapshot comes before start, and collection is off
      // from the start, so it is answered with get-snapshot-error. The script sleeps 10 s, past
      // the 2 s timeout, so the snapshot is taken on timeout and the run still succeeds.
      File.WriteAllText(input, "##dotTrace[\"get-snapshot\"]\n##dotTrace[\"start\"]\n");
      var (code, output) = Run("start", "--framework=NetCore", "--save-to=" + Path.Combine(myDir, "s.dtp"), "--service-input=" + input,
        "--collect-data-from-start=off", "--timeout=2s", Script("sleep 10"));
      Assert.Equal(ExitCode.Success, code);
      Assert.True(output.Contains("##dotTrace[\"ready\"]"), output);
      Assert.Contains("##dotTrace[\"get-snapshot-error\"", output); // nothing collected yet
      Assert.Contains("##dotTrace[\"started\"", output);
      Assert.Contains("Taking a snapshot on timeout...", output);
      Assert.True(File.Exists(Path.Combine(myDir, "s.dtp")));
    }

    [Fact]
    public void AttachSnapshotsOnTimeoutAndDetachesOrWhenTheProcessEnds()
    {
      // Attaching with a 1 s timeout snapshots on timeout and detaches, leaving the target alive.
      // The finally kills it even if an assertion fails.
      using (var target = Process.Start("sleep", "30"))
        try
        {
          var snapshot = Path.Combine(myDir, "attach.dtp");
          var (code, output) = Run("attach", target.Id.ToString(), "--save-to=" + snapshot, "--timeout=1s");
          Assert.True(code == ExitCode.Success, output);
          Assert.Contains("Taking a snapshot on timeout...", output);
          Assert.Contains("pid=" + target.Id + "\n", File.ReadAllText(snapshot));
          Assert.False(target.HasExited);
        }
        finally { target.Kill(); }
      // A target that ends by itself after about a second also ends the session with a snapshot,
      // and that snapshot holds no exit-code entry.
      using (var target = Process.Start("sleep", "1"))
      {
        var snapshot = Path.Combine(myDir, "ended.dtp");
        var (code, output) = Run("attach", target.Id.ToString(), "--save-to=" + snapshot);
        Assert.True(code == ExitCode.Success, output);
        Assert.DoesNotContain("exit-code=", File.ReadAllText(snapshot));
      }
    }

    [Fact]
    public void AttachWithNoProcessListsTheRunningOnes()
    {
      using (var target = Process.Start("sleep", "30"))
        try
        {
          // attach with no process ID lists running processes as "pid name" lines and returns
          // Success without profiling anything.
          var (code, output) = Run("attach");
          Assert.True(code == ExitCode.Success, output);
          Assert.Contains("\n" + target.Id + " sleep\n", output);
          Assert.DoesNotContain("Profiling in progress", output);
        }
        finally { target.Kill(); }
    }

    [Fact]
    public void CtrlCTakesASnapshotAndStopsTheTarget()
    {
      // Under Mono, Ctrl+C reaches the program only from a terminal: run it under script's pseudo-terminal.
      var snapshot = Path.Combine(myDir, "c.dtp");
      // exec replaces the shell with the Mono process, so the profiler becomes script's direct
      // child and its PID can be read from /proc.
      var command = "exec mono " + typeof(ProfilerProgram).Assembly.Location + " start --framework=NetCore --service-output=on --save-to=" + snapshot + " /bin/sleep 30";
      // script -q -f -c runs the command on a pseudo-terminal and discards its typescript into
      // /dev/null. -f flushes each write, so lines can be read as they arrive.
      var info = new ProcessStartInfo("script", "-qfc \"" + command + "\" /dev/null") {UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true};
      using (var script = Process.Start(info))
      {
        var profiler = "";
        try
        {
          // Lines are read until the ready message appears, bounded by a 20 s wait.
          var ready = Task.Run(() => { while (!script.StandardOutput.ReadLine().Contains("##dotTrace[\"ready\"]")) { } });
          Assert.True(ready.Wait(20000), "not ready");
          // This /proc file lists script's child PIDs, which because of exec is just the profiler.
          // It then receives SIGINT, as Ctrl+C would send it.
          profiler = File.ReadAllText("/proc/" + script.Id + "/task/" + script.Id + "/children").Trim();
          Process.Start("kill", "-INT " + profiler).WaitForExit();
          var rest = script.StandardOutput.ReadToEndAsync();
          Assert.True(script.WaitForExit(20000), "still running");
          Assert.Contains("Taking a snapshot... To quit without taking the snapshot, press Ctrl+C", rest.Result);
          Assert.Contains("Collected snapshot: " + snapshot, rest.Result);
          // The snapshot's third line is "pid=<id>" of the target. That its /proc entry is gone
          // shows the interrupt also ended the target.
          var pid = File.ReadAllText(snapshot).Split('\n')[2];
          Assert.StartsWith("pid=", pid);
          Assert.False(Directory.Exists("/proc/" + pid.Substring(4)), "target still running");
        }
        finally
        {
          // If the run is still going, the profiler is killed before script. profiler stays ""
          // when its PID was never read.
          if (!script.HasExited) { Process.Start("kill", "-KILL " + profiler).WaitForExit(); script.Kill(); }
        }
      }
    }

    [Fact]
    public void LogFileCoreLogsAndTempDirectory()
    {
      // The directory "new" does not exist yet, so the log file's directory has to be created by
      // the run.
      var log = Path.Combine(myDir, "new", "run.log");
      var logs = Directory.CreateDirectory(Path.Combine(myDir, "logs")).FullName;
      var temp = Directory.CreateDirectory(Path.Combine(myDir, "temp")).FullName;
      var snapshot = "--save-to=" + Path.Combine(myDir, "l.dtp");
      var (code, output) = Run("start", "--framework=NetCore", snapshot, "--debug-logging", "--log-file=" + log, "--core-logs-directory=" + logs, "--temp-directory=" + temp, "/bin/true");
      Assert.True(code == ExitCode.Success, output);
      // With --temp-directory the core log is the only file written there. It is copied by file
      // name into --core-logs-directory, and the printed LOG_DONE line names its temp path.
      var coreLog = Assert.Single(Directory.GetFiles(temp));
      Assert.Contains(">LOG_DONE>core>" + coreLog + ">", output);
      Assert.Equal(File.ReadAllText(coreLog), File.ReadAllText(Path.Combine(logs, Path.GetFileName(coreLog))));
      Assert.Contains("| ConsoleProfilerRunner | Preparing to profile...", File.ReadAllText(log));
      Assert.DoesNotContain("[VERBOSE]", output); // debug lines go to the log file only

      (code, output) = Run("start", "--framework=NetCore", snapshot, "--overwrite", "--debug-logging", "--temp-directory=" + temp, "/bin/true");
      Assert.Contains("[VERBOSE] : [CustomAction] OnSnapshotDone", output);
    }
  }
}
