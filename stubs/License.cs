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
  /// <summary>The product's settings location, as the newer platform names it.</summary>
  [EnvironmentComponent]
  public class ProductSettingsLocation : Env.Components.ProductSettingsLocation
  {
  }
}

namespace JetBrains.Application
{
  [ShellComponent]
  public class HelpSystem
  {
    public enum HelpKind { Verbal }
  }

  [ShellComponent]
  public class OpensUri
  {
    public void OpenUri(Uri uri) { System.Diagnostics.Process.Start(uri.ToString()); }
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
  public abstract class LicenseCheckerComponent
  {
    private readonly Util.Lazy.Lazy<IMainWindow> myMainWindow;

    protected LicenseCheckerComponent(Lifetime lifetime, IApplicationDescriptor descriptor, ProductSettingsLocation productSettingsLocation,
                                      LicenseSettingsLocation licenseSettingsLocation, JetBrainsLicenseServerAccess licenseServerAccess,
                                      Util.Lazy.Lazy<IMainWindow> mainWindow, OpensUri opensUri, HelpSystem help, IThreading threading)
    {
      myMainWindow = mainWindow;
      IsCheckAllowed = new Property<bool>("IsCheckAllowed", true);
      threading.Queue(lifetime, "License check", () =>
      {
        if (!licenseServerAccess.TryObtainLicense(descriptor.ProductName)) ShutdownProduct();
      });
    }

    public IProperty<bool> IsCheckAllowed { get; private set; }

    public IMainWindow MainWindow { get { return myMainWindow.Value; } }

    public virtual void ShutdownProduct()
    {
      Logger.LogMessage(LoggingLevel.WARN, "No valid licence: the product shuts down");
    }
  }
}
