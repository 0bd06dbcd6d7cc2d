/*
 * Declares the service messages the console profiler writes and the commands it reads, each tagged
 * with its message name. Messages about a process carry its pid and executable path,
 * snapshot-saved carries a pid and a file name, and ready carries no data. Commands share an
 * optional pid that limits them to one process. The DataMember names are the serialized field
 * names, so renaming them changes the message format.
 */
using System.Runtime.Serialization;
using JetBrains.CommandLine.Interop.ServiceMessages;

namespace JetBrains.dotTrace.ConsoleProfiler.Controller
{
  /// <summary>A message about one profiled process: its pid and executable.</summary>
  [DataContract(Namespace = "JetBrains.dotTrace.ConsoleProfiler")]
  public abstract class ProcessServiceMessage : AbstractServiceMessage
  {
    protected ProcessServiceMessage(int processId, string executable)
    {
      ProcessId = processId;
      Executable = executable;
    }

    /// <summary>
    /// Required, so a serialized message must include pid.
    /// </summary>
    [DataMember(Name = "pid", IsRequired = true)]
    public int ProcessId { get; private set; }

    [DataMember(Name = "path", IsRequired = true)]
    public string Executable { get; private set; }
  }

  /// <summary>
  /// Carries no data: only the message name is sent.
  /// </summary>
  [ServiceMessage("ready")]
  public sealed class ReadyServiceMessage : AbstractServiceMessage { }

  [ServiceMessage("disconnected")]
  public sealed class DisconnectedServiceMessage : ProcessServiceMessage
  {
    public DisconnectedServiceMessage(int processId, string executable) : base(processId, executable) { }
  }

  [ServiceMessage("started")]
  public sealed class StartedServiceMessage : ProcessServiceMessage
  {
    public StartedServiceMessage(int processId, string executable) : base(processId, executable) { }
  }

  [ServiceMessage("stopped")]
  public sealed class StoppedServiceMessage : ProcessServiceMessage
  {
    public StoppedServiceMessage(int processId, string executable) : base(processId, executable) { }
  }

  [ServiceMessage("start-error")]
  public sealed class StartErrorServiceMessage : ProcessServiceMessage
  {
    public StartErrorServiceMessage(int processId, string executable) : base(processId, executable) { }
  }

  [ServiceMessage("drop-error")]
  public sealed class DropErrorServiceMessage : ProcessServiceMessage
  {
    public DropErrorServiceMessage(int processId, string executable) : base(processId, executable) { }
  }

  [ServiceMessage("get-snapshot-error")]
  public sealed class GetSnapshotErrorServiceMessage : ProcessServiceMessage
  {
    public GetSnapshotErrorServiceMessage(int processId, string executable) : base(processId, executable) { }
  }

  /// <summary>
  /// This is not a ProcessServiceMessage: it carries the saved snapshot's file under "filename"
  /// instead of the executable under "path".
  /// </summary>
  [ServiceMessage("snapshot-saved")]
  [DataContract(Namespace = "JetBrains.dotTrace.ConsoleProfiler")]
  public sealed class SnapshotSavedServiceMessage : AbstractServiceMessage
  {
    public SnapshotSavedServiceMessage(int processId, string fileName)
    {
      ProcessId = processId;
      FileName = fileName;
    }

    [DataMember(Name = "pid", IsRequired = true)]
    public int ProcessId { get; private set; }

    [DataMember(Name = "filename", IsRequired = true)]
    public string FileName { get; private set; }
  }

  /// <summary>A command read from the service input; without a pid it applies to every profiled process.</summary>
  [DataContract(Namespace = "JetBrains.dotTrace.ConsoleProfiler")]
  public abstract class ServiceCommand : AbstractServiceMessage
  {
    /// <summary>
    /// Optional. When a command gives no pid, the value is null and the command applies to every
    /// connected process.
    /// </summary>
    [DataMember(Name = "pid", IsRequired = false)]
    public int? ProcessId { get; private set; }
  }

  [ServiceMessage("start")]
  public sealed class StartServiceCommand : ServiceCommand { }

  [ServiceMessage("get-snapshot")]
  public sealed class GetSnapshotServiceCommand : ServiceCommand { }

  [ServiceMessage("drop")]
  public sealed class DropServiceCommand : ServiceCommand { }

  /// <summary>
  /// The controller maps this to the core Disconnect command, which is also the mapping for any
  /// command it does not otherwise recognize.
  /// </summary>
  [ServiceMessage("disconnect")]
  public sealed class DisconnectServiceCommand : ServiceCommand { }

  /// <summary>
  /// The controller answers help by printing the messaging help text and sends nothing to the
  /// processes.
  /// </summary>
  [ServiceMessage("help")]
  public sealed class HelpServiceCommand : ServiceCommand { }
}
