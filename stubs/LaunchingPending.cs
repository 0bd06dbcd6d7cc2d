// Placeholder for the configurator and external launcher stand-ins that the profile-from-viewer issue writes
// (JetBrains.Profiler.Configurator, .ExternalLauncher, .Host.Configuration): only the names the welcome screen takes,
// doing nothing, so that the Home tab builds before that issue is merged. Delete this file when it is.
using JetBrains.Application;
using JetBrains.Profiler.Host.Configuration;

namespace JetBrains.Profiler.Host.Configuration
{
  public class ProfileConfiguration
  {
    public string Executable { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
    public string ProfilingType { get; set; }
  }
}

namespace JetBrains.Profiler.Configurator
{
  public sealed class ProfileGroup { }
  public interface INamingProvider { }
  public interface IBehaviorProvider { }
  public interface IConfigurator { }

  [ShellComponent]
  public class Configurator : IConfigurator { }
}

namespace JetBrains.Profiler.ExternalLauncher
{
  public interface IExternalLauncher { }

  [ShellComponent]
  public class ExternalLauncher : IExternalLauncher { }
}
