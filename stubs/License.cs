// Stand-in for the platform's licensing (JetBrains.UI.License) and its licence server: the server here
// always refuses, so the check shuts the product down. Also the settings locations and help/URI services it takes.
using System;
using System.IO;
using JetBrains.Application;
using JetBrains.Application.Env.Components;
using JetBrains.DataFlow;
using JetBrains.Threading;
using JetBrains.UI.Application;
using JetBrains.UI.License.LicenseServerSupport.JBAccount;
using JetBrains.Util.Logging;

namespace JetBrains.Application.Env.Components
{
  public class AnyProductSettingsLocation
  {
    public virtual string Folder { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData); } }
  }

  [EnvironmentComponent]
  public class ProductSettingsLocation : AnyProductSettingsLocation
  {
  }

  [EnvironmentComponent]
  public class LicenseSettingsLocation : AnyProductSettingsLocation
  {
    public override string Folder { get { return Path.Combine(base.Folder, "Licenses"); } }
  }
}

namespace JetBrains.Application.Environment.Components
{
  /// <summary>The product's settings location, as the newer platform names it, and the folder the product runs from.</summary>
  [EnvironmentComponent]
  public class ProductSettingsLocation : Env.Components.ProductSettingsLocation
  {
    public Util.FileSystemPath InstallDir { get { return Util.FileSystemPath.Parse(Path.GetDirectoryName(typeof(ProductSettingsLocation).Assembly.Location)); } }
  }
}

namespace JetBrains.Application
{
  [ShellComponent]
  public class OpensUri
  {
    public void OpenUri(Uri uri) { UriOpener.Open(uri.AbsoluteUri); }
  }
}

namespace JetBrains.UI.License.LicenseServerSupport.JBAccount
{
  /// <summary>The licence server. This stand-in has no server behind it and refuses every request.</summary>
  [EnvironmentComponent]
  public class JetBrainsLicenseServerAccess
  {
    public bool TryObtainLicense(string productName)
    {
      Logger.LogMessage(LoggingLevel.WARN, "Licence server: no licence for " + productName);
      return false;
    }
  }
}

namespace JetBrains.UI.License
{
  /// <summary>Checks the product's licence once the application runs; without one it shuts the product down.</summary>
  public abstract class LicenseCheckerComponent : ILicenseCheckerComponent
  {
    private readonly Util.Lazy.Lazy<IMainWindow> myMainWindow;
    private readonly IApplicationDescriptor myDescriptor;
    private readonly JetBrainsLicenseServerAccess myLicenseServerAccess;

    protected LicenseCheckerComponent(Lifetime lifetime, IApplicationDescriptor descriptor, ProductSettingsLocation productSettingsLocation,
                                      LicenseSettingsLocation licenseSettingsLocation, JetBrainsLicenseServerAccess licenseServerAccess,
                                      Util.Lazy.Lazy<IMainWindow> mainWindow, OpensUri opensUri, HelpSystem help, IThreading threading)
    {
      myMainWindow = mainWindow;
      myDescriptor = descriptor;
      myLicenseServerAccess = licenseServerAccess;
      IsCheckAllowed = new Property<bool>("IsCheckAllowed", true);
      threading.Queue(lifetime, "License check", () =>
      {
        if (!licenseServerAccess.TryObtainLicense(descriptor.ProductName)) ShutdownProduct();
      });
    }

    public IProperty<bool> IsCheckAllowed { get; private set; }

    public IMainWindow MainWindow { get { return myMainWindow.Value; } }

    /// <summary>Shows the licence state: the server is asked again, and refuses.</summary>
    public void ShowLicense(UI.Theming.ITheming theming)
    {
      var state = myLicenseServerAccess.TryObtainLicense(myDescriptor.ProductName) ? "licensed" : "no licence";
      TextDialog.Show(MainWindow, "License Information", null, myDescriptor.ProductName + ": " + state, "The licence server refused: there is no licence to show.");
    }

    /// <summary>The vendor's feedback page for the product.</summary>
    public Uri GetSubmitFeedbackUrl()
    {
      return new Uri("http://www.profiler-vendor.example/feedback?product=" + Uri.EscapeDataString(myDescriptor.ProductName));
    }

    public virtual void ShutdownProduct()
    {
      Logger.LogMessage(LoggingLevel.WARN, "No valid licence: the product shuts down");
    }
  }
}
