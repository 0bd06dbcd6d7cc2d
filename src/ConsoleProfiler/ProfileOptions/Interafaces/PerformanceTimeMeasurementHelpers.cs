/*
 * Default time measurement: the platform Default on Windows, PerformanceCounter elsewhere, fixed
 * once at class initialization.
 */
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces {
  public static class PerformanceTimeMeasurementHelpers {
    public static readonly PerformanceTimeMeasurement Default = PlatformUtil.IsRunningUnderWindows ? PerformanceTimeMeasurement.Default : PerformanceTimeMeasurement.PerformanceCounter;
  }
}
