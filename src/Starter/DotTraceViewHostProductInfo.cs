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
        return (ByteArrayIcon)DotTraceClipart.ProductIcon;
      }
    }

    public ImageSource ProductAboutBoxImage
    {
      get
      {
        return Imaging.CreateBitmapSourceFromHBitmap(DotTraceClipart.ProductAboutBox.GetHbitmap(), System.IntPtr.Zero,
          Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }
    }

    public ImageSource ProductAboutBoxImageHighDpi
    {
      get
      {
        return Imaging.CreateBitmapSourceFromHBitmap(DotTraceClipart.ProductAboutBoxHighDpi.GetHbitmap(), System.IntPtr.Zero,
          Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }
    }
  }
}
