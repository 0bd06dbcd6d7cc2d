/*
 * Gives the viewer host its presentable name, its icon and its About box images. Each About image
 * is turned from a GDI bitmap handle into a WPF ImageSource, and the handle is released right
 * after the conversion.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JetBrains.Application;
using JetBrains.Application.Environment;
using JetBrains.dotTrace.resources;
using JetBrains.DotTrace.DataStructures;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;
using System.Windows;
using System.Windows.Interop;

namespace JetBrains.dotTrace.Starter
{
  [EnvironmentComponent]
  public class DotTraceViewHostProductInfo : DotTraceBaseProductInfo
  {
    public DotTraceViewHostProductInfo(Lifetime lifetime, HostInfo hostInfo, ApplicationPackages apppkgs, ILogger logger)
      : base(lifetime, hostInfo, apppkgs, logger)
    {
    }


    public override string ProductPresentableName
    {
      get
      {
        return "dotTrace Performance Viewer";
      }
    }

    public override Icon ProductIcon
    {
      get
      {
        // The clipart icon is cast to ByteArrayIcon before it is returned as the Icon the base
        // class expects.
        return (ByteArrayIcon)DotTraceClipart.ProductIcon;
      }
    }

    public ImageSource ProductAboutBoxImage
    {
      get
      {
        // Each read of this property makes a new GDI handle and a new ImageSource, since nothing
        // is cached.
        var hBitmap = DotTraceClipart.ProductAboutBox.GetHbitmap();
        try
        {
          // The finally block deletes the handle even when the conversion throws, so no GDI object
          // is left behind on either path.
          return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero,
            Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        finally { DeleteObject(hBitmap); }
      }
    }

    public ImageSource ProductAboutBoxImageHighDpi
    {
      get
      {
        // Works the same way as ProductAboutBoxImage, but uses the high-DPI clipart bitmap.
        var hBitmap = DotTraceClipart.ProductAboutBoxHighDpi.GetHbitmap();
        try
        {
          return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero,
            Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        finally { DeleteObject(hBitmap); }
      }
    }

    /// <summary>Releases the bitmap handle that GetHbitmap made, once the image source holds its own copy.</summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll")]
    private static extern bool DeleteObject(System.IntPtr hObject);
  }
}
