/*
 * Sampling options shared by the start and attach variants. The class fixes the profile type to
 * Sampling and adds a Windows-filtered safer-sampling switch that both variants inherit.
 */
using JetBrains.Util.CommandLineMapper.Attributes;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    /// <summary>
    /// IsDefault marks Sampling as the default value of the profiling-type group, which matches the
    /// attach usage example that calls Sampling the default mode.
    /// </summary>
    [ExplicitGroupDefinition("profiling-type", "Sampling", IsDefault = true)]
    public abstract class SamplingProfileTypeOptionsBase : PerformanceProfileTypeOptions
    {
        protected SamplingProfileTypeOptionsBase(PerformanceTimeMeasurement timeMeasurement) : base(ProfileType.Sampling, timeMeasurement)
        {
        }

        protected SamplingProfileTypeOptionsBase() : base(ProfileType.Sampling)
        {
        }

        /// <summary>
        /// Declared on the base, so both the start and attach variants carry this switch, and it
        /// stays false unless the option is given.
        /// </summary>
        [WindowsOptionFilter, BoolOption("use-safer-sampling", HelpText = "Significantly reduces the risk of freezes and crashes when profiling .NET Core 3.0 or later. GC information will not be available, and the snapshot may contain fewer samples per second.")]
        public readonly bool AllowSyncStackWalkWindows;
    }
}
