/*
 * Start-mode variant of the sampling options. Besides the inherited time-measurement and
 * safer-sampling switches, it adds a Nix-filtered switch for earlier .NET Core support.
 */
using JetBrains.Util.CommandLineMapper.Attributes;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    public class SamplingProfileTypeOptionsStart : SamplingProfileTypeOptionsBase, IProfileTypeOptionsStart
    {
        public SamplingProfileTypeOptionsStart(PerformanceTimeMeasurement timeMeasurement) : base(timeMeasurement)
        {
        }

        public SamplingProfileTypeOptionsStart()
        {
        }

        /// <summary>
        /// Declared here rather than on the base, so the attach variant does not carry this option,
        /// and it stays false unless the option is given.
        /// </summary>
        [NixOptionFilter, BoolOption("support-earlier-net-core", HelpText = "Enable support for .NET Core 3.0 and earlier. Note that because of .NET Core limitations, the profiled application may hang or crash during profiling.")]
        public readonly bool AllowAsyncStackWalk;
    }
}
