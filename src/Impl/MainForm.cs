using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using JetBrains.DataFlow;
using JetBrains.dotTrace.UI;
using JetBrains.UI.CrossFramework;
using StatusBar = System.Windows.Controls.Primitives.StatusBar;

namespace JetBrains.dotTrace.Impl
{
  internal sealed class MainForm : Form, IWinFormsMainWindow
  {
    private readonly IProperty<StatusBar> myStatusbarProperty = new Property<StatusBar>("StatusBar");
    private readonly Panel myMainPanelArea;
    private readonly ElementHost myStatusbarArea;
    private readonly StatusBar myStatusbar;
    private readonly StatusBarItem myStatusBarItem;

    public MainForm()
    {
      Name = "DotTraceMainWnd";
      BackColor = DotTraceColorTable.GeneralBackgroundTabsColor;
      var backBrush = new System.Windows.Media.SolidColorBrush(DotTraceColorTable.GeneralBackgroundTabsColor.ToAvalonColor());

      myStatusBarItem = new StatusBarItem();
      myStatusbar = new StatusBar {Background = backBrush, Items = {myStatusBarItem}};
      myMainPanelArea = new Panel {Dock = DockStyle.Fill};
      myStatusbarArea = new ElementHost {Dock = DockStyle.Bottom, AutoSize = true, Height = 24, Child = myStatusbar};


      this.SuspendLayout();

      Controls.Add(myMainPanelArea);
      Controls.Add(myStatusbarArea);

      ResumeLayout(true);
    }

    public void SetContent(Control control)
    {
      myMainPanelArea.Controls.Clear();
      myMainPanelArea.Controls.Add(control);
    }

    public void SetTitle(string title)
    {
      Text = title;
    }

    public IProperty<StatusBar> StatusBar
    {
      get { return myStatusbarProperty; }
    }

    public StatusBarItem StatusBarTextItem
    {
      get {return myStatusBarItem; }
    }

    public void ShowAndActivate()
    {
      Show();
      Activate();

      myStatusbarProperty.SetValue(myStatusbar);
    }

    void IWinFormsMainWindow.SuspendLayout()
    {
      SuspendLayout();
    }

    void IWinFormsMainWindow.ResumeLayout()
    {
      ResumeLayout();
    }

    event System.ComponentModel.CancelEventHandler IWinFormsMainWindow.Closing
    {
      add { Closing += value; }
      remove { Closing -= value; }
    }
  }
}
