/*
 * Shows an image as a borderless splash window the size of the image, centred on screen, and draws
 * it through a layered-window helper whenever the form becomes visible.
 */
using System.Windows.Forms;
using System.Drawing;
using JetBrains.UI.Interop;

namespace JetBrains.dotTrace.Viewer.Impl
{
  class SplashForm : Form
  {
    private readonly Image myImage;
    private readonly Rectangle myRect;

    public SplashForm(Image image)
    {
      myImage = image;

      myRect = new Rectangle(0, 0, myImage.Width, myImage.Height);

      Height = myImage.Height;
      Width = myImage.Width;
      CenterToScreen();
    }

    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams createParams = base.CreateParams;
        createParams.Style = unchecked((int)WindowStyles.WS_POPUP);
        // WS_POPUP alone removes caption and borders; the tool-window flag keeps it off the
        // taskbar, and layered enables per-pixel drawing.
        createParams.ExStyle = (int)(WindowStylesEx.WS_EX_TOOLWINDOW | WindowStylesEx.WS_EX_LAYERED);
        return createParams;
      }
    }


    protected override void OnVisibleChanged(System.EventArgs e)
    {
      if (!Visible)
        return;

      Helpers.ShowLayered(Handle, new Rectangle(Location, Size), graphics => graphics.DrawImage(myImage, myRect));
    }
  }
}
