// Stand-in for the platform's application host and window branding (JetBrains.Application,
// JetBrains.Application.BuildScript.Application): the running product's technical name and version, taken from the
// program's assembly, and the icon of its main window.
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.UI.Application;

namespace JetBrains.Application
{
  public class HostProductInfo
  {
    public HostProductInfo(string technicalName, string version) { ProductTechnicalName = technicalName; Version = version; }
    public string ProductTechnicalName { get; private set; }
    public string Version { get; private set; }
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
      HostProductInfo = new HostProductInfo(name.Name, name.Version.ToString());
    }

    public HostProductInfo HostProductInfo { get; private set; }
  }
}

namespace JetBrains.Application.BuildScript.Application
{
  public interface IWindowBranding
  {
    IProperty<Icon> WindowIcon { get; }
  }

  [ShellComponent]
  public class WindowBranding : IWindowBranding
  {
    public WindowBranding([Optional] IMainWindow mainWindow)
    {
      var form = mainWindow as Form;
      WindowIcon = new Property<Icon>("WindowIcon", form == null ? null : form.Icon);
    }

    public IProperty<Icon> WindowIcon { get; private set; }
  }
}
