/*
 * Mapped options for service messages: whether status messages go to stdout and where control
 * messages are read from. The class also writes the text of the service-messages help topic. The
 * help method first writes an intro with option examples formatted from the ServiceInput field. It
 * then writes a table of input commands and a table of output notifications, each row a signed
 * message followed by its description in a second column.
 */
using JetBrains.CommandLine.Interop.ServiceMessages;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    public sealed class MessagingServiceOptions
    {
        /// <summary>
        /// Binds the Help method below to this topic name. The help texts of both options refer to
        /// the same topic with the literal service-messages, so changing this value leaves those
        /// references pointing at the old name.
        /// </summary>
        public const string HelpTopic = "service-messages";
        /// <summary>
        /// Every message row in the help is built by concatenating this prefix, so the rows follow
        /// any change to this value.
        /// </summary>
        public const string MessageSignature = "##dotTrace";

        #region CommandLineMapper

        [ProhibitExternalUsage]
        public MessagingServiceOptions()
        {
        }

        /// <summary>
        /// Auto is the default, and per its help text it enables output only when service input is
        /// also enabled. That ties this option's effective value to ServiceInput below.
        /// </summary>
        [EnumOption("service-output", typeof(ServiceOutput), SymbolicValue = "auto|on|off", DefaultValue = ServiceOutput.Auto, HelpText = "Enable output service messages (sent to stdout).\nIf auto, output messages will be enabled only if --service-input is also enabled.\nTo see details, use: ${AppName} ${Help} service-messages")]
        public readonly ServiceOutput ServiceOutput;

        /// <summary>
        /// The default is the string null, which the help text describes as disabled.
        /// </summary>
        [ServiceInputOption("service-input", DefaultValue = "null", HelpText = "Enable input service messages.\nTo control profiling by writing messages to stdin, use ${--}${Key}${=}stdin. By default, disabled.\nIgnored if --use-api is specified.\nTo see details, use: ${AppName} ${Help} service-messages")]
        public readonly ServiceInput ServiceInput;

        [HelpTopic(HelpTopic)]
        public static void Help(FormattedTextBuilder text, IOptionFormatter optionFormatter, int optionColumnWidth, int descriptionColumnWidth)
        {
            // FormatNameAndValue renders the option from the ServiceInput lambda together with a
            // concrete value. The intro therefore shows real option syntax, once for stdin and
            // once for a file path.
            text.LocalizedText("You can control profiling using service messages").NewLine().LocalizedText("To control profiling by writing messages to stdin of ${AppName}, use").Space().Text(optionFormatter.FormatNameAndValue<MessagingServiceOptions, ServiceInput>(x => x.ServiceInput, ServiceInput.Stdin)).NewLine().LocalizedText("If the profiled process is a console application, you can also communicate with ${AppName} using a file on the disk (instead of stdin). To do this, use").Space().Text(optionFormatter.FormatNameAndValue<MessagingServiceOptions, ServiceInput>(x => x.ServiceInput, ServiceInput.FromFile(FileSystemPath.Parse("path/messages.svc", FileSystemPathInternStrategy.INTERN)))).Break();
            // IncreaseIndent opens the stdin table here. The DecreaseIndent at the start of the
            // stdout section closes it before that table opens its own indent.
            text.NewLine().LocalizedText("stdin messages:").Separator().IncreaseIndent();
            // Each row writes the message text, moves to optionColumnWidth, then writes the
            // description with descriptionColumnWidth. AlignEnd closes that alignment before the
            // next row's NewLine.
            text.NewLine().Text(MessageSignature + "[\"start\", {pid: 1234}]").AlignTo(optionColumnWidth).LocalizedText("Start collecting performance data.\nIf pid is not specified, the command is applied to every profiled process.", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"get-snapshot\", {pid: 1234}]").AlignTo(optionColumnWidth).LocalizedText("Get snapshot and stop collecting new data.\nIf pid is not specified, the command is applied to every profiled process.\nNote: after taking a snapshot, the profiler goes to 'stopped' state.\nTo continue collecting data, run \"start\" command.", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"drop\", {pid: 1234}]").AlignTo(optionColumnWidth).LocalizedText("Discard all collected data and stop collecting new data.\nIf pid is not specified, the command is applied to every profiled process.\nNote: after dropping a snapshot, the profiler goes to 'stopped' state.\nTo continue collecting data, run \"start\" command.", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"disconnect\", {pid: 1234}]").AlignTo(optionColumnWidth).LocalizedText("Disconnect profiler.\nIf you started profiling with 'start', the profiled process will be killed.\nIf you started profiling with 'attach', the profiler will detach from the process.\nIf pid is not specified, the command is applied to every profiled process.", descriptionColumnWidth).AlignEnd();
            // Written after the stdin rows and at the table's indent, as a framing rule that
            // applies to every stdin message.
            text.NewLine().LocalizedText("Important: Messages must always start with a new line and end with a carriage return!");
            text.DecreaseIndent().Break().NewLine().LocalizedText("stdout messages:").Separator().IncreaseIndent();
            text.NewLine().Text(MessageSignature + "[\"ready\"]").AlignTo(optionColumnWidth).LocalizedText("Profiler is ready to connect to processes", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"connected\", {pid: 1234, path:\"executable\"}]").AlignTo(optionColumnWidth).LocalizedText("Profiler is connected to the profiled process", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"started\", {pid: 1234, path:\"executable\"}]").AlignTo(optionColumnWidth).LocalizedText("Profiler started collecting performance data", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"stopped\", {pid: 1234, path:\"executable\"}]").AlignTo(optionColumnWidth).LocalizedText("Profiler stopped collecting performance data", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"snapshot-saved\", {pid: 1234, filename:\"path-to-snapshot-index-file\"}]").AlignTo(optionColumnWidth).LocalizedText("Snapshot is taken", descriptionColumnWidth).AlignEnd();
            text.NewLine().Text(MessageSignature + "[\"disconnected\", {pid: 1234, path:\"executable\"}]").AlignTo(optionColumnWidth).LocalizedText("Profiler disconnected from the profiled process", descriptionColumnWidth).AlignEnd();
        }

        #endregion
    }
}
