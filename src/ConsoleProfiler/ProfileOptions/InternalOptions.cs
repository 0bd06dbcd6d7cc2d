/*
 * Advanced options group named "internal" that carries diagnostic settings: a debug-logging switch
 * and three optional paths, for the log file, temporary files and copied core logs.
 * DotTraceProfileOptions reads these through its pass-through properties.
 */
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    [AdvancedOptions("internal")]
    public class InternalOptions
    {
        public InternalOptions()
        {
        }

        /// <summary>
        /// Sets only DebugLogging, so LogFile, TempDirectory and CoreLogsDir stay null when this
        /// constructor is used.
        /// </summary>
        public InternalOptions(bool debugLogging)
        {
            DebugLogging = debugLogging;
        }

        #region CommandLineMapper

        [OptionOrder(3000), BoolOption("debug-logging", HelpText = "Enable debug logging")]
        public readonly bool DebugLogging;

        [OptionOrder(3000), FileOption("log-file", HelpText = "File name for saving logs")]
        public readonly FileSystemPath LogFile;

        [OptionOrder(3000), DirectoryOption("temp-directory", HelpText = "The directory where temporary files should be stored")]
        public readonly FileSystemPath TempDirectory;

        [OptionOrder(3000), DirectoryOption("core-logs-directory", HelpText = "The directory where core logs files should be copied to")]
        public readonly FileSystemPath CoreLogsDir;

        #endregion
    }
}
