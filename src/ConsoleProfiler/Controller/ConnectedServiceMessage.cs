/*
 * Serializable service message, tagged "connected", that reports a process ID and a process name
 * under the required keys "pid" and "path"; code builds it with the public constructor, while the
 * private one is kept for implicit construction.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using JetBrains.CommandLine.Interop.ServiceMessages;

namespace JetBrains.dotTrace.ConsoleProfiler.Controller {
  [ServiceMessage("connected")]
  [DataContract(Namespace = "JetBrains.dotTrace.ConsoleProfiler")]
  public sealed class ConnectedServiceMessage : AbstractServiceMessage {
    [UsedImplicitly]
    private ConnectedServiceMessage() { }

    public ConnectedServiceMessage(int processId, [NotNull] string processName) {
      ProcessId = processId;
      ProcessName = processName;
    }

    [DataMember(Name = "pid", IsRequired = true)]
    public int ProcessId { get; private set; }

    [DataMember(Name = "path", IsRequired = true)]
    public string ProcessName { get; private set; }
  }
}
