// Stand-in for the platform's window branding (JetBrains.Application.BuildScript.Application.IWindowBranding): the
// icon the product's windows carry, the main window's.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.UI.Application;

namespace JetBrains.Application.BuildScript.Application
{
  public interface IWindowBranding
  {
    IProperty<Icon> WindowIcon { get; }
  }

  [ShellComponent]
  public class WindowBranding : IWindowBranding
  {
    public WindowBranding(IMainWindow mainWindow)
    {
      WindowIcon = new Property<Icon>("WindowIcon", ((Form) mainWindow).Icon);
    }

    public IProperty<Icon> WindowIcon { get; private set; }
  }
}
