/*
 * Derives two settings from the messaging options: where service commands are read from, and
 * whether service messages are printed. It builds the message writer and the command controller
 * from those settings. The controller starts a single background reader when the first profiled
 * process connects. Each line read is parsed as a service command and mapped to a core command,
 * which goes to every connected process or only to the one with the given pid. Parse failures are
 * echoed through the writer, which prints only when output is enabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.CommandLine.Interop.ServiceMessages;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;

namespace JetBrains.dotTrace.ConsoleProfiler.Controller
{
  /// <summary>
  /// Builds the service message output and the controller that reads service commands, as the messaging
  /// options say: input from nowhere (default), stdin or a file, ignored with --use-api; output on, off, or
  /// (auto) only where input is on.
  /// </summary>
  public sealed class MessageServiceFactory
  {
    private readonly ServiceInput myInput;
    private readonly bool myOutput;

    public MessageServiceFactory([Optional] IProfileOptions options)
    {
      var command = options?.Command as IDefaultModeCommand;
      var messaging = command?.MessagingOptions;
      // Input is forced to Null, whatever the messaging options say, when there is no command,
      // when the command is not a default-mode command, or when --use-api is set.
      myInput = command == null || command.UseApi ? ServiceInput.Null : messaging?.ServiceInput ?? ServiceInput.Null;
      var output = messaging?.ServiceOutput ?? ServiceOutput.Auto;
      // On forces output on. Auto turns output on only when there is an input source: input Stdin
      // gives output on, input Null gives output off. Any other value turns output off.
      myOutput = output == ServiceOutput.On || output == ServiceOutput.Auto && myInput != ServiceInput.Null;
    }

    public MessageServiceOutput BuildServiceOutput(ServiceMessaging messaging) => new MessageServiceOutput(messaging, myOutput);

    /// <summary>
    /// The controller gets a new output writer that uses the same enabled flag.
    /// </summary>
    public ICustomProfilingViewer BuildController(bool isAttach, ServiceMessaging messaging, IMeasureProfilerCommandProcessingListener listener) =>
      new ServiceCommandController(myInput, messaging, listener, BuildServiceOutput(messaging));

    public string GetServiceInputSourceName() => myInput.ToString();
  }

  public sealed class MessageServiceOutput
  {
    private readonly ServiceMessaging myMessaging;
    private readonly bool myEnabled;

    public MessageServiceOutput(ServiceMessaging messaging, bool enabled)
    {
      myMessaging = messaging;
      myEnabled = enabled;
    }

    public void Write(AbstractServiceMessage message)
    {
      // Each message is serialized by the shared ServiceMessaging and written to stdout as one
      // line. When output is disabled, nothing is written.
      if (myEnabled) Console.Out.WriteLine(myMessaging.Serialize(message));
    }

    public void WriteCustomMessage(string text)
    {
      if (myEnabled) Console.Out.WriteLine(text);
    }
  }

  /// <summary>Reads service commands from stdin or a file and runs them on the profiled processes.</summary>
  public sealed class ServiceCommandController : ICustomProfilingViewer
  {
    private readonly ServiceInput myInput;
    private readonly ServiceMessaging myMessaging;
    private readonly IMeasureProfilerCommandProcessingListener myListener;
    private readonly MessageServiceOutput myOutput;

    public ServiceCommandController(ServiceInput input, ServiceMessaging messaging, IMeasureProfilerCommandProcessingListener listener, MessageServiceOutput output)
    {
      myInput = input;
      myMessaging = messaging;
      myListener = listener;
      myOutput = output;
    }

    public void BeforeProfilingStarted(Lifetime profilerLifetime, IHostProfileSubscription subscription)
    {
      // Without an input source, no reader thread is started.
      if (myInput == ServiceInput.Null) return;
      // Commands are read once a process is connected, so that they have a process to act on.
      var reading = 0;
      // This callback runs for each connection, possibly on different threads.
      // Interlocked.Exchange lets only the first connection start reading, so later processes are
      // served by the same reader.
      subscription.Connections.ForEachItemFreeThreaded(profilerLifetime, (lt, core) =>
      {
        if (Interlocked.Exchange(ref reading, 1) == 0) Read(profilerLifetime, subscription);
      });
    }

    private void Read(Lifetime profilerLifetime, IHostProfileSubscription subscription)
    {
      // The thread is a background thread, so a ReadLine that is still blocked does not keep the
      // process alive.
      new Thread(() =>
      {
        // The file is created if it is missing and opened with sharing that lets other processes
        // write to it, or delete it, while it is read.
        using (var reader = myInput == ServiceInput.Stdin ? Console.In : new StreamReader(new FileStream(myInput.File.FullPath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
          while (profilerLifetime.IsAlive)
          {
            var line = reader.ReadLine();
            // End of input ends reading for stdin. A file may still grow, so it is polled every
            // 100 ms until the profiler lifetime ends.
            if (line == null)
            {
              if (myInput == ServiceInput.Stdin) return;
              Thread.Sleep(100);
              continue;
            }
            try
            {
              // Lines that parse to something other than a command are skipped.
              if (myMessaging.Parse(line) is ServiceCommand command) Execute(command, subscription);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
              // A malformed line is reported through the output writer, so it appears only when
              // output is on, and reading continues.
              myOutput.WriteCustomMessage(e.Message);
            }
          }
      }) {IsBackground = true, Name = "Service input"}.Start();
    }

    private void Execute(ServiceCommand command, IHostProfileSubscription subscription)
    {
      // help prints the messaging help topic straight to stdout, regardless of the output setting,
      // and sends nothing to processes.
      if (command is HelpServiceCommand)
      {
        Console.Out.Write(CommandLineMapper.WriteHelp(typeof(DotTraceProfileOptions), MessagingServiceOptions.HelpTopic));
        return;
      }
      // start, get-snapshot and drop map to their own core commands. Every other command,
      // disconnect included, maps to Disconnect.
      var coreCommand = command is StartServiceCommand ? MeasureCoreCommand.Start
        : command is GetSnapshotServiceCommand ? MeasureCoreCommand.SaveSnapshot
        : command is DropServiceCommand ? MeasureCoreCommand.Stop
        : MeasureCoreCommand.Disconnect;
      // Only measure-core connections receive commands, and a null pid targets all of them. A
      // failure is reported to the listener for that process, and the command still goes to the
      // remaining processes.
      foreach (var core in subscription.Connections.Items.OfType<IMeasureCoreHostProfile>())
        if (command.ProcessId == null || command.ProcessId == core.ProfileeProcessInfo.ProcessId)
          if (!core.ExecuteCommand(coreCommand))
            myListener.OnCommandFailure(core, coreCommand);
    }
  }
}
