/*
 * Builds one ProfileConfiguration per run, either from the parsed commands or from an XML file.
 * Both paths fill the same fields: profiling type, time measurement, API control, whether data is
 * collected from the start, and the start-or-attach target. Problems with the file are raised as
 * ArgumentException messages that name the file.
 */
using System;
using System.Xml.Linq;
using JetBrains.Annotations;
using JetBrains.CommandLine.Interop.ServiceMessages;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Options.ProcessFilter;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  /// <summary>
  /// Builds the profiler configuration of a run: from the start and attach commands, or from an XML
  /// configuration file (root element ProfileConfiguration, see README).
  /// </summary>
  [UsedImplicitly]
  public sealed class ConfigurationBuilder
  {
    public ProfileConfiguration BuildConfigurationFromCommands([NotNull] IDefaultModeCommand command)
    {
      if (command == null) throw new ArgumentNullException(nameof(command));
      // With no type option, the type is Sampling. Enum.Parse throws when a name has no
      // ProfilingType member.
      var config = new ProfileConfiguration
      {
        ProfilingType = (ProfilingType) Enum.Parse(typeof(ProfilingType), (command.ProfileTypeOption?.Type ?? ProfileType.Sampling).ToString()),
        TimeMeasurement = (command.ProfileTypeOption as ProfileOptions.PerformanceProfileTypeOptions)?.TimeMeasurement.ToString(),
        ControlledByApi = command.UseApi,
        // As the option's help says, --collect-data-from-start is ignored where no service input could start collecting.
        CollectDataFromStart = command.StartImmediately || (command.MessagingOptions?.ServiceInput ?? ServiceInput.Null) == ServiceInput.Null,
        CoreOptions = command.CoreOptions
      };
      // A start command passes Runtime Any as null. A command that is neither start nor attach
      // leaves Argument unset.
      if (command is IStandaloneCommand start)
        config.Argument = new StandaloneArgument(start.Application, start.Arguments, start.WorkingDirectory, start.ProfileProcessesMask,
          start.Runtime == ProfileRuntime.Any ? null : start.Runtime.ToString());
      else if (command is IAttachCommand attach)
        config.Argument = new AttachArgument(attach.ProcessSpec);
      return config;
    }

    public ProfileConfiguration BuildConfigurationFromXml([NotNull] FileSystemPath configPath)
    {
      XElement root;
      try
      {
        // Any failure while loading the file, such as a missing file or malformed XML, is rethrown
        // as an ArgumentException that names the file and keeps the original exception as its
        // inner exception.
        root = XDocument.Load(configPath.FullPath).Root;
      }
      catch (Exception e)
      {
        throw new ArgumentException(string.Format("Cannot read the configuration file {0}: {1}", configPath.QuoteIfNeeded(), e.Message), e);
      }
      // Only the local name of the root is checked, so a root in any XML namespace is accepted.
      if (root == null || root.Name.LocalName != "ProfileConfiguration")
        throw new ArgumentException(string.Format("{0} is not a profiling configuration: its root must be <ProfileConfiguration>", configPath.QuoteIfNeeded()));

      // Missing elements get defaults: ProfilingType is Sampling (parsed ignoring case),
      // ControlledByApi is false, CollectDataFromStart is true, and TimeMeasurement is null. A
      // boolean element with invalid text throws FormatException, which is not wrapped.
      var config = new ProfileConfiguration
      {
        ProfilingType = (ProfilingType) Enum.Parse(typeof(ProfilingType), (string) root.Element("ProfilingType") ?? "Sampling", true),
        TimeMeasurement = (string) root.Element("TimeMeasurement"),
        ControlledByApi = (bool?) root.Element("ControlledByApi") ?? false,
        CollectDataFromStart = (bool?) root.Element("CollectDataFromStart") ?? true
      };
      var standalone = root.Element("Standalone");
      var attach = root.Element("Attach");
      // When both targets are present, Standalone is used and Attach is ignored.
      if (standalone != null)
      {
        var workingDirectory = (string) standalone.Attribute("WorkingDirectory");
        // Every attribute except Executable is optional; a missing WorkingDirectory gives a null
        // path.
        config.Argument = new StandaloneArgument(FileSystemPath.Parse((string) standalone.Attribute("Executable")),
          (string) standalone.Attribute("Arguments"), workingDirectory == null ? null : FileSystemPath.Parse(workingDirectory),
          (string) standalone.Attribute("ProfileChildProcesses"), (string) standalone.Attribute("Runtime"));
      }
      else if (attach != null)
      {
        var pid = (int?) attach.Attribute("Pid");
        // A Pid attribute selects attaching by pid; otherwise the Name attribute is used. Example:
        // <Attach Pid="1234"/> attaches by pid, while <Attach Name="app"/> attaches by name.
        config.Argument = new AttachArgument(pid != null ? new PidProcessSpec(pid.Value) : (IProcessSpec) new NameProcessSpec((string) attach.Attribute("Name")));
      }
      else
        throw new ArgumentException(string.Format("{0} names no <Standalone> or <Attach> target", configPath.QuoteIfNeeded()));
      return config;
    }
  }
}
