/*
 * Attach-mode variant of the sampling options that adds nothing to SamplingProfileTypeOptionsBase.
 * Both constructors forward to the base, and the parameterless one keeps the default time
 * measurement.
 */
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    public class SamplingProfileTypeOptionsAttach : SamplingProfileTypeOptionsBase, IProfileTypeOptionsAttach
    {
        public SamplingProfileTypeOptionsAttach(PerformanceTimeMeasurement timeMeasurement) : base(timeMeasurement)
        {
        }

        public SamplingProfileTypeOptionsAttach()
        {
        }
    }
}
