/*
 * Root options object for the command line. It holds the chosen mode command and the internal
 * sub-options, and exposes the internal logging and temp-directory settings. It also supplies
 * usage examples and an exit-code epilog to the generated help. The class-level attributes declare
 * the application name and help-key support, and the command field names three command types.
 */
using System;
using System.Collections.Generic;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Attributes;
using JetBrains.Util.CommandLineMapper.CLI;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    [SupportsHelpCommand, AppName("dottrace", null), ImplicitGroupDefinition("<new-options-style>", HelpText = "New command line style unified with other Contoso dotTools."), SupportsHelpKeys]
    public class DotTraceProfileOptions : Interafaces.IProfileOptions
    {
        public DotTraceProfileOptions()
        {
        }

        /// <summary>
        /// internalOptions defaults to null, and every usage example below passes null. LogFile,
        /// CoreLogsDir, TempDirectory and DebugLogging all read through this object, so they need a
        /// non-null InternalOptions.
        /// </summary>
        public DotTraceProfileOptions(Interafaces.IBaseMode command, InternalOptions internalOptions = null)
        {
            myCommand = command;

            myInternalOptions = internalOptions;
        }

        public Interafaces.IBaseMode Command => myCommand;

        public FileSystemPath LogFile => myInternalOptions.LogFile;

        public FileSystemPath CoreLogsDir => myInternalOptions.CoreLogsDir;

        public FileSystemPath TempDirectory => myInternalOptions.TempDirectory;

        public bool DebugLogging => myInternalOptions.DebugLogging;

        #region For help only

        #region Examples

        // ReSharper disable once UnusedMember.Global
        [UsageExamples]
        public static IEnumerable<UsageExample> GetExamples()
        {
            // Each example pairs a fully built options object with its description and a platform
            // filter attribute: NixOptionFilterAttribute on the first two,
            // WindowsOptionFilterAttribute on the last two. The positional arguments must match
            // the text. For example, the Mono example passes /usr/bin/mono as the executable,
            // MyApp.exe as its argument and ProfileRuntime.Mono as the runtime.
            yield return new UsageExample(new DotTraceProfileOptions(new StartCommand("snapshot.dtp", new SamplingProfileTypeOptionsStart(), FileSystemPath.Parse("/usr/bin/dotnet", FileSystemPathInternStrategy.INTERN), "./MyNetCoreApp.dll", null, null, false, null, false, false, Interafaces.ProfileRuntime.NetCore), null),
                "Profile the 'MyApp' .NET Core application using the 'Sampling' mode, save a snapshot to the 'snapshot.dtp' file in the current directory:", new NixOptionFilterAttribute());

            yield return new UsageExample(new DotTraceProfileOptions(new StartCommand("snapshot.dtp", new TimelineProfileTypeOptionsStart(), FileSystemPath.Parse("/usr/bin/mono", FileSystemPathInternStrategy.INTERN), "MyApp.exe", null, null, false, null, false, false, Interafaces.ProfileRuntime.Mono), null),
                "Profile the 'MyApp.exe' Mono application using the 'Timeline' mode, save a snapshot to the 'snapshot.dtp' file in the current directory:", new NixOptionFilterAttribute());

            yield return new UsageExample(new DotTraceProfileOptions(new StartCommand("snapshot.dtp", new TracingProfileTypeOptionsStart(), FileSystemPath.Parse("MyApp.exe", FileSystemPathInternStrategy.INTERN), null, null, null, false, null, false, false, Interafaces.ProfileRuntime.Any), null),
                "Profile the 'MyApp.exe' application using the 'Tracing' mode, save a snapshot to the 'snapshot.dtp' file in the current directory:", new WindowsOptionFilterAttribute());

            // Here 1234 is the process id and TimeSpan.FromSeconds(30) is the 30-second timeout
            // stated in the description.
            yield return new UsageExample(new DotTraceProfileOptions(new AttachCommand("snapshot.dtp", new SamplingProfileTypeOptionsAttach(), 1234, false, TimeSpan.FromSeconds(30), false, false), null),
                "Profile an already running application with PID=1234 using the default 'Sampling' mode; save a snapshot to the 'snapshot.dtp' file in the current directory on process exit. If the process does not finish in 30 seconds, take a snapshot and detach:", new WindowsOptionFilterAttribute());
        }

        #endregion

        #region Epilog

        [HelpEpilog]
        public static void HelpEpilog(FormattedTextBuilder help)
        {
            // The {0,6:D} format prints each ExitCode member's numeric value right-aligned in a
            // six-character field, so both codes line up before their labels.
            help.LocalizedText("A performance snapshot is taken either by timeout (set in config) or after the profiled application finishes working.").Break().NewLine().LocalizedText("Exit codes: ").NewLine().Text("{0,6:D}".FormatEx(ExitCode.Success)).LocalizedText(" = Success").NewLine().Text("{0,6:D}".FormatEx(ExitCode.Failure)).LocalizedText(" = Failure");
        }

        #endregion

        #endregion

        #region CommandLineMapper

        [SubOptions]
        readonly InternalOptions myInternalOptions;

        /// <summary>
        /// CommandGroup names StartCommand, AttachCommand and XmlFileCommand for this field.
        /// Callers reach the held command through the Command property, typed as IBaseMode.
        /// </summary>
        [OptionOrder(4000), CommandGroup(typeof(StartCommand), typeof(AttachCommand), typeof(XmlFileCommand))]
        readonly Interafaces.IBaseMode myCommand;

        #endregion
    }
}
