// Stand-in for the platform's help, product information and Help menu actions (JetBrains.UI.Application help,
// JetBrains.Application host and product info, JetBrains.Application.StdApplicationUI[.About],
// JetBrains.Application.Diagnostics): the help system asks its providers, the offline help is a file beside the
// program, an address is handed to the system's opener (xdg-open) where there is one and logged, and the About,
// licence and log windows are plain Windows Forms dialogs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Environment;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.UI.Application;
using JetBrains.Util.Logging;
using Presentation = JetBrains.Application.UI.Actions.ActionPresentation;
using Update = JetBrains.Application.UI.Actions.DelegateUpdate;
using Execute = JetBrains.Application.UI.Actions.DelegateExecute;

namespace JetBrains.UI.Application
{
  /// <summary>Opens addresses: hands each to the system's opener where there is one, and logs and records it.</summary>
  public static class UriOpener
  {
    private static readonly List<string> ourOpened = new List<string>();

    /// <summary>The addresses opened so far, oldest first.</summary>
    public static IList<string> Opened { get { lock (ourOpened) return ourOpened.ToList(); } }

    public static void Open(string uri)
    {
      lock (ourOpened) ourOpened.Add(uri);
      var opener = (System.Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
        .Select(folder => Path.Combine(folder, "xdg-open")).FirstOrDefault(File.Exists);
      Logger.LogMessage(LoggingLevel.INFO, "Open address: " + uri + (opener == null ? " (no system opener)" : ""));
      if (opener != null) Process.Start(new ProcessStartInfo(opener, "\"" + uri + "\"") {UseShellExecute = false});
    }
  }

  [ShellComponent]
  public class UIApplication : JetBrains.Application.UI.Components.UIApplication
  {
    public UIApplication(IMainWindow mainWindow) : base(mainWindow) { }
  }

  /// <summary>A source of help: the help system asks the providers that support a kind, highest priority first.</summary>
  public interface IShowHelp
  {
    double Priority { get; }
    HelpSystem.HelpKind[] SupportedKinds { get; }
    bool ShowHelp(string keyword, HelpSystem.HelpKind kind);
  }

  /// <summary>Shows help for a keyword through the first provider that shows it, else opens the product's online
  /// help address for the keyword.</summary>
  public class HelpSystem
  {
    public enum HelpKind { Verbal }

    private readonly IEnumerable<IShowHelp> myShowHelps;

    public HelpSystem(IEnumerable<IShowHelp> showhelps) { myShowHelps = showhelps; }

    public virtual void ShowHelp(string keyword, HelpKind kind)
    {
      if (myShowHelps.Where(h => h.SupportedKinds.Contains(kind)).OrderByDescending(h => h.Priority).Any(h => h.ShowHelp(keyword, kind))) return;
      var host = JetBrains.Application.Components.ComponentContainer.Current.TryGetComponent<IApplicationHost>();
      if (host != null && host.HostProductInfo != null && host.HostProductInfo.HelpUrl != null)
        UriOpener.Open(host.HostProductInfo.HelpUrl + "/" + keyword + ".html");
    }
  }

  /// <summary>The offline help: the file <c>&lt;product technical name&gt;.chm</c> beside the program.</summary>
  [ShellComponent]
  public class OfflineHelp
  {
    private readonly IApplicationHost myHost;

    public OfflineHelp(IApplicationHost host) { myHost = host; }

    public string HelpFile
    {
      get { return Path.Combine(Path.GetDirectoryName(typeof(OfflineHelp).Assembly.Location), myHost.HostProductInfo.ProductTechnicalName + ".chm"); }
    }

    public bool IsOfflineHelpFilePresent() { return File.Exists(HelpFile); }

    public Util.FileSystemPath GetOfflineHelpFilePath() { return Util.FileSystemPath.Parse(HelpFile); }

    public void ShowOfflineHelp(string topic) { UriOpener.Open(HelpFile + (topic == null ? "" : "::/" + topic)); }
  }

  /// <summary>The licence checker as the program's commands see it.</summary>
  public interface ILicenseCheckerComponent
  {
    void ShowLicense(Theming.ITheming theming);
    Uri GetSubmitFeedbackUrl();
  }

  /// <summary>A plain dialog of lines of text, an optional image beside them, and OK.</summary>
  public class TextDialog : Form
  {
    public TextDialog(string caption, Image image, params string[] lines)
    {
      Text = caption;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MinimizeBox = MaximizeBox = ShowInTaskbar = false;
      ClientSize = new Size(480, 320);
      var ok = new Button {Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom};
      Controls.Add(new TextBox {Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill,
                                Text = string.Join(System.Environment.NewLine, lines)});
      if (image != null) Controls.Add(new PictureBox {Image = image, Dock = DockStyle.Left, Width = image.Width + 16, SizeMode = PictureBoxSizeMode.CenterImage});
      Controls.Add(ok);
      AcceptButton = CancelButton = ok;
      ActiveControl = ok;
    }

    public string Lines { get { return Controls.OfType<TextBox>().Single().Text; } }

    public static void Show(IWin32Window owner, string caption, Image image, params string[] lines)
    {
      using (var dialog = new TextDialog(caption, image, lines)) dialog.ShowDialog(owner);
    }
  }
}

namespace JetBrains.UI.Theming
{
  public interface ITheming { }

  /// <summary>The themes: here the one the system's colours make.</summary>
  [ShellComponent]
  public class Theming : ITheming { }
}

namespace JetBrains.Application
{
  /// <summary>What the product says of itself: its names, icon, version and addresses.</summary>
  public abstract class HostProductInfo
  {
    public abstract string ProductPresentableName { get; }
    public abstract string ProductTechnicalName { get; }
    public abstract Icon ProductIcon { get; }
    public abstract Version Version { get; }
    public abstract Uri ProductUrl { get; }
    /// <summary>The online help; a topic is at <c>HelpUrl/&lt;keyword&gt;.html</c>.</summary>
    public abstract string HelpUrl { get; }
  }

  public interface IApplicationHost
  {
    HostProductInfo HostProductInfo { get; }
  }

  [ShellComponent]
  public class ApplicationHost : IApplicationHost
  {
    public ApplicationHost(HostProductInfo productInfo) { HostProductInfo = productInfo; }
    public HostProductInfo HostProductInfo { get; private set; }
  }
}

namespace JetBrains.Application.Environment
{
  /// <summary>The host program's facts: where it runs from.</summary>
  [ShellComponent]
  public class HostInfo
  {
    public string InstallDir { get { return Path.GetDirectoryName(typeof(HostInfo).Assembly.Location); } }
  }

  /// <summary>The packages the application is made of: here its loaded assemblies.</summary>
  [ShellComponent]
  public class ApplicationPackages
  {
    public IEnumerable<System.Reflection.AssemblyName> Packages { get { return JetBrains.Application.Components.ComponentContainer.ProgramTypes().Select(t => t.Assembly).Distinct().Select(a => a.GetName()); } }
  }
}

namespace JetBrains.Application.License2
{
  public enum EvaluationUsageMode { COMMERCIAL, NON_COMMERCIAL, EVALUATION }

  /// <summary>What a licence is for: the signatures a licence key must carry and the use it is granted for.</summary>
  public abstract class LicensedEntity
  {
    public abstract IEnumerable<string> Signatures { get; }
    public abstract EvaluationUsageMode Mode { get; }
  }
}

namespace JetBrains.Util
{
  /// <summary>An icon kept as the bytes of an .ico file.</summary>
  public sealed class ByteArrayIcon
  {
    private readonly byte[] myBytes;

    private ByteArrayIcon(byte[] bytes) { myBytes = bytes; }

    public static explicit operator ByteArrayIcon(byte[] bytes) { return new ByteArrayIcon(bytes); }

    public static implicit operator Icon(ByteArrayIcon icon) { return new Icon(new MemoryStream(icon.myBytes)); }
  }
}

namespace JetBrains.Application.StdApplicationUI
{
  internal static class HelpMenu
  {
    public static IWin32Window Owner(IDataContext context) { return (IWin32Window) Form.ActiveForm ?? context.TryGetComponent<IMainWindow>(); }

    public static HostProductInfo Product(IDataContext context) { return context.GetComponent<IApplicationHost>().HostProductInfo; }
  }

  /// <summary>Opens the product's page.</summary>
  [Action("Product Page")]
  public class ProductPageAction : IExecutableAction
  {
    public bool Update(IDataContext context, Presentation presentation, Update nextUpdate) { return HelpMenu.Product(context).ProductUrl != null; }
    public void Execute(IDataContext context, Execute nextExecute) { context.GetComponent<UIApplication>().OpenUri(HelpMenu.Product(context).ProductUrl); }
  }

  /// <summary>Shows the licence the checker holds.</summary>
  [Action("License Information...")]
  public class ShowEnterLicenseAction : IExecutableAction
  {
    public bool Update(IDataContext context, Presentation presentation, Update nextUpdate) { return context.TryGetComponent<ILicenseCheckerComponent>() != null; }
    public void Execute(IDataContext context, Execute nextExecute) { context.GetComponent<ILicenseCheckerComponent>().ShowLicense(context.GetComponent<JetBrains.UI.Theming.ITheming>()); }
  }

  /// <summary>Opens the licence checker's feedback address (the program's handler of the same id runs ahead).</summary>
  [Action("Submit Feedback...")]
  public class SubmitFeedbackAction : IExecutableAction
  {
    public bool Update(IDataContext context, Presentation presentation, Update nextUpdate) { return context.TryGetComponent<ILicenseCheckerComponent>() != null; }
    public void Execute(IDataContext context, Execute nextExecute) { context.GetComponent<UIApplication>().OpenUri(context.GetComponent<ILicenseCheckerComponent>().GetSubmitFeedbackUrl()); }
  }
}

namespace JetBrains.Application.StdApplicationUI.About
{
  /// <summary>Shows the product's name, version and icon, and its licence.</summary>
  [Action("&About...")]
  public class AboutBoxAction : IExecutableAction
  {
    public bool Update(IDataContext context, Presentation presentation, Update nextUpdate) { return true; }

    public void Execute(IDataContext context, Execute nextExecute)
    {
      var product = HelpMenu.Product(context);
      var entity = context.TryGetComponent<License2.LicensedEntity>();
      var icon = product.ProductIcon;
      TextDialog.Show(HelpMenu.Owner(context), "About " + product.ProductPresentableName, icon == null ? null : icon.ToBitmap(),
                      product.ProductPresentableName, "Version " + product.Version,
                      entity == null ? "Not licensed" : "Licensed for " + entity.Mode + " use: no licence", product.ProductUrl == null ? "" : product.ProductUrl.ToString());
    }
  }
}

namespace JetBrains.Application.Diagnostics
{
  /// <summary>Shows the program's log file.</summary>
  [Action("Show &Log")]
  public class ShowLogAction : IExecutableAction
  {
    public bool Update(IDataContext context, Presentation presentation, Update nextUpdate) { return true; }

    public void Execute(IDataContext context, Execute nextExecute)
    {
      string text;
      try { text = File.ReadAllText(Logger.LogFile); }
      catch (IOException) { text = "The log is empty: logging is off or nothing was logged yet."; }
      TextDialog.Show(StdApplicationUI.HelpMenu.Owner(context), "Log: " + Logger.LogFile, null, text.Split(new[] {System.Environment.NewLine, "\n"}, StringSplitOptions.None));
    }
  }
}
