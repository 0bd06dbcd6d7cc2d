/*
 * Shared base for performance profiling types that adds a time-measurement option on top of the
 * profile type stored by ProfileTypeOptionsBase.
 */
using JetBrains.Util.CommandLineMapper.Attributes;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    public abstract class PerformanceProfileTypeOptions : ProfileTypeOptionsBase
    {
        /// <summary>
        /// Chains to the two-argument constructor with PerformanceTimeMeasurementHelpers.Default,
        /// which is where the subclasses' parameterless constructors end up.
        /// </summary>
        protected PerformanceProfileTypeOptions(ProfileType type) : this(type, PerformanceTimeMeasurementHelpers.Default)
        {
        }

        protected PerformanceProfileTypeOptions(ProfileType type, PerformanceTimeMeasurement timeMeasurement) : base(type)
        {
            TimeMeasurement = timeMeasurement;
        }

        /// <summary>
        /// Two OptionDefaultValue attributes declare PerformanceCounter under
        /// WindowsOptionFilterAttribute and CpuInstruction with no filter. Instances built through
        /// the constructors get whatever value they are passed.
        /// </summary>
        [EnumOption("time-measurement", typeof(PerformanceTimeMeasurement), HelpText = "Defines how dotTrace calculates time. Default: ${DefaultValue}. For details, refer to dotTrace online help"), OptionDefaultValue(PerformanceTimeMeasurement.PerformanceCounter, typeof(WindowsOptionFilterAttribute)), OptionDefaultValue(PerformanceTimeMeasurement.CpuInstruction, null)]
        public readonly PerformanceTimeMeasurement TimeMeasurement;
    }
}
