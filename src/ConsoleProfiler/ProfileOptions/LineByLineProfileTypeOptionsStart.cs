/*
 * Start-mode options for the LineByLine profiling type, declared as the "LineByLine" value of the
 * profiling-type group. The parameterless constructor leaves the time measurement to
 * PerformanceProfileTypeOptions, which uses PerformanceTimeMeasurementHelpers.Default.
 */
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    [ExplicitGroupDefinition("profiling-type", "LineByLine")]
    public class LineByLineProfileTypeOptionsStart : PerformanceProfileTypeOptions, Interafaces.IProfileTypeOptionsStart
    {
        public LineByLineProfileTypeOptionsStart(Interafaces.PerformanceTimeMeasurement timeMeasurement) : base(Interafaces.ProfileType.LineByLine, timeMeasurement)
        {
        }
        public LineByLineProfileTypeOptionsStart() : base(Interafaces.ProfileType.LineByLine)
        {
        }
    }
}
