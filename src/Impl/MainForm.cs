/*
 * Main window of the standalone application: a WinForms form with a fill-docked panel for the
 * current content and, where the WPF types load, a WPF status bar docked at the bottom. The status
 * bar is built in the constructor but published through the StatusBar property only when
 * ShowAndActivate runs. Until then, subscribers to that property receive no bar. Without WPF,
 * StatusBar and StatusBarTextItem return null and publishing is skipped.
 */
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
    private readonly Panel myMainPanelArea;
    private readonly WpfStatusBar myWpfStatusBar; // null where WPF does not load (under Mono): the form opens without its status bar

    public MainForm()
    {
      Name = "DotTraceMainWnd";
      BackColor = DotTraceColorTable.GeneralBackgroundTabsColor;
      myMainPanelArea = new Panel {Dock = DockStyle.Fill};


      // Layout is suspended while both children are added and is resumed with a full layout pass
      // afterwards.
      this.SuspendLayout();

      Controls.Add(myMainPanelArea);
      // Only TypeLoadException is swallowed, leaving myWpfStatusBar null; any other failure
      // propagates out of the constructor.
      try { myWpfStatusBar = CreateStatusBar(); } catch (System.TypeLoadException) { }

      ResumeLayout(true);
    }

    /// <summary>
    /// Callers must first check that myWpfStatusBar is non-null, as ShowAndActivate does.
    /// </summary>
    private void PublishStatusBar()
    {
      myWpfStatusBar.myStatusbarProperty.SetValue(myWpfStatusBar.myStatusbar);
    }

    private WpfStatusBar CreateStatusBar()
    {
      return new WpfStatusBar(this);
    }

    /// <summary>
    /// Holds the WPF status bar, its one text item and the property through which the bar is
    /// published. Constructing it adds an ElementHost of height 24, docked at the bottom of the
    /// form.
    /// </summary>
    private sealed class WpfStatusBar
    {
      internal readonly IProperty<StatusBar> myStatusbarProperty = new Property<StatusBar>("StatusBar");
      internal readonly StatusBar myStatusbar;
      internal readonly StatusBarItem myStatusBarItem;

      internal WpfStatusBar(MainForm form)
      {
        var backBrush = new System.Windows.Media.SolidColorBrush(DotTraceColorTable.GeneralBackgroundTabsColor.ToAvalonColor());

        myStatusBarItem = new StatusBarItem();
        myStatusbar = new StatusBar {Background = backBrush, Items = {myStatusBarItem}};
        form.Controls.Add(new ElementHost {Dock = DockStyle.Bottom, AutoSize = true, Height = 24, Child = myStatusbar});
      }
    }

    public void SetContent(Control control)
    {
      // Clear removes the previous content without disposing it, so the panel shows one control at
      // a time.
      myMainPanelArea.Controls.Clear();
      myMainPanelArea.Controls.Add(control);
    }

    public void SetTitle(string title)
    {
      Text = title;
    }

    public IProperty<StatusBar> StatusBar
    {
      get { return myWpfStatusBar == null ? null : myWpfStatusBar.myStatusbarProperty; }
    }

    public StatusBarItem StatusBarTextItem
    {
      get {return myWpfStatusBar == null ? null : myWpfStatusBar.myStatusBarItem; }
    }

    public void ShowAndActivate()
    {
      Show();
      Activate();

      // The bar is published here, after Show and Activate, not in the constructor; every call
      // sets the property again.
      if (myWpfStatusBar != null) PublishStatusBar();
    }

    /// <summary>
    /// The explicit interface members forward to the Form's own layout methods and Closing event.
    /// </summary>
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
