/*
 * Shows a borderless splash window for as long as its controller lives. The controller's
 * constructor checks the icon and image, builds a SplashForm sized to the image and shows it at
 * once. Dispose closes and then disposes that form. The form contains only a PictureBox that fills
 * its client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.dotTrace.Starter;

namespace JetBrains.dotTrace.Impl
{
  internal class SplashController : ISplashController
  {
    private readonly Icon myIcon;
    private readonly Bitmap myImage;
    private readonly SplashForm myForm;

    public SplashController([NotNull] Icon icon, [NotNull] Bitmap image)
    {
      if (icon == null) throw new ArgumentNullException("icon");
      if (image == null) throw new ArgumentNullException("image"); 

      myIcon = icon;
      myImage = image;
      myForm = new SplashForm(myIcon, myImage);
      // The splash appears immediately on construction; no separate show call exists.
      myForm.Show();
    }

    public void Dispose()
    {
      myForm.Close();
      myForm.Dispose();
    }
  }

  class SplashForm : Form
  {
    public SplashForm(Icon icon, Image image)
    {
      SuspendLayout();

      FormBorderStyle = FormBorderStyle.None;
      MinimizeBox = MaximizeBox = ControlBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterScreen;
      Icon = icon;
      // The client area is set to the image size, so the fill-docked picture displays the image at
      // its own size.
      ClientSize = image.Size;
      Opacity = 0.99;


      var pictureBox =
        new PictureBox
        {
          Dock = DockStyle.Fill,
          Location = new Point(0, 0),
          TabIndex = 0,
          TabStop = false,
          Image = image
        };

      Controls.Add(pictureBox);

      // Passing false resumes layout without forcing an immediate layout pass.
      ResumeLayout(false);

    }

  }
}
