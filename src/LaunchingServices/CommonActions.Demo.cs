using System.IO;
using JetBrains.Profiler.Host.Configuration;

namespace JetBrains.dotTrace.LaunchingServices
{
  public static partial class CommonActions
  {
    /// <summary>The demo profile the welcome screen offers: RayTraceDemo.exe of the program's Demo folder, run there and sampled.</summary>
    public static ProfileConfiguration DemoProfileConfiguration
    {
      get
      {
        var demo = Path.Combine(Path.GetDirectoryName(typeof(CommonActions).Assembly.Location), "Demo");
        return new ProfileConfiguration {Executable = Path.Combine(demo, "RayTraceDemo.exe"), WorkingDirectory = demo, ProfilingType = "Sampling"};
      }
    }
  }
}
