using System.ComponentModel;
using System.Windows.Forms;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.UI
{
  /// <summary>The viewer's main window: a Windows Forms form with a content area and a status bar.</summary>
  public interface IWinFormsMainWindow : IMainWindow
  {
    void SetContent(Control control);
    void SetTitle(string title);
    void ShowAndActivate();
    void SuspendLayout();
    void ResumeLayout();
    event CancelEventHandler Closing;
  }
}
