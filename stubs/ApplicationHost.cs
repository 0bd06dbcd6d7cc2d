// Stand-in for the platform's application host (JetBrains.Application): the running product's technical name and
// version, taken from the program's assembly.
using System.Reflection;

namespace JetBrains.Application
{
  public class HostProductInfo
  {
    public HostProductInfo(string technicalName, System.Version version) { ProductTechnicalName = technicalName; Version = version; }
    public string ProductTechnicalName { get; private set; }
    public System.Version Version { get; private set; }
  }

  public interface IApplicationHost
  {
    HostProductInfo HostProductInfo { get; }
  }

  [ShellComponent]
  public class ApplicationHost : IApplicationHost
  {
    public ApplicationHost()
    {
      var name = (Assembly.GetEntryAssembly() ?? typeof(ApplicationHost).Assembly).GetName();
      HostProductInfo = new HostProductInfo(name.Name, name.Version);
    }

    public HostProductInfo HostProductInfo { get; private set; }
  }
}
