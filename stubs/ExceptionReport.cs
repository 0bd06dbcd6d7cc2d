// Stand-in for the platform's exception reporting (JetBrains.Application.ExceptionReport, JetBrains.UI.ExceptionReport):
// reporters attached to the log store each logged exception in a folder and hand it to a report service. Each
// exception first gets the data of the report data providers, those handed in and those the component container
// composed; it is stored unless a composed storage behaviour says not to, and the composed application trait may
// override the report mode and strategy. The message box report service shows the user the report without the stack trace.
using System;
using System.IO;
using System.Linq;
using JetBrains.Application.Components;
using JetBrains.Application.Env.Components;
using JetBrains.DataFlow;
using JetBrains.Application.Progress;
using JetBrains.Util.Logging;

namespace JetBrains.Application.ExceptionReport
{
  public interface IExceptionReportService { void Report(Exception exception); }
  public interface IExceptionReportStrategy { bool ShouldReport(Exception exception); }
  public interface IExceptionReportDataProvider { void ProvideExceptionData(Exception exception); }
  public interface IExceptionStorageBehavior { bool StoreExceptions { get; } }

  public interface IExceptionReportingApplicationTrait
  {
    IExceptionReportStrategy OverrideDefaultExceptionReportStrategy { get; }
    bool? OverrideModeReportExceptions { get; }
  }

  public static class ExceptionData
  {
    /// <summary>Attaches a block of text, under its heading, to the exception's report.</summary>
    public static void AddData(this Exception exception, string heading, string text) { exception.Data[heading] = text; }
    public static void AddData(this Exception exception, string heading, Func<string> text) { exception.AddData(heading, text()); }

    /// <summary>The exception's report: the exception (with its stack trace, or only its type and message), then each
    /// block of data attached to it under its heading.</summary>
    public static string ReportText(this Exception exception, bool stackTrace = true)
    {
      return (stackTrace ? exception.ToString() : exception.GetType().FullName + ": " + exception.Message) + string.Concat(exception.Data.Keys.Cast<object>().Select(key => "\n--- " + key + "\n" + exception.Data[key]));
    }
  }
  public interface IExceptionStorageLocator { string Folder { get; } }

  public class ReportAllExceptionReportStrategy : IExceptionReportStrategy
  {
    public bool ShouldReport(Exception exception) { return true; }
  }

  public class SubmitNothingExceptionReportStrategy : IExceptionReportStrategy
  {
    public bool ShouldReport(Exception exception) { return false; }
  }

  /// <summary>Reports nothing to the user: the exception manager has stored it already.</summary>
  public class DefaultExceptionReportService : IExceptionReportService
  {
    public void Report(Exception exception) { }
  }

  public class TempFolderExceptionStorageLocator : IExceptionStorageLocator
  {
    public TempFolderExceptionStorageLocator(string name) { Folder = Path.Combine(Path.GetTempPath(), name, "Exceptions"); }
    public string Folder { get; private set; }
  }

  public class ProductExceptionStorageLocator : IExceptionStorageLocator
  {
    public ProductExceptionStorageLocator(AnyProductSettingsLocation location, IApplicationDescriptor descriptor, object unused)
    {
      Folder = Path.Combine(location.Folder, descriptor.ProductName, "Exceptions");
    }
    public string Folder { get; private set; }
  }

  /// <summary>Keeps each reported exception as a text file in the storage folder.</summary>
  public class ExceptionManager
  {
    private readonly IExceptionStorageLocator myLocator;

    public ExceptionManager(Lifetime lifetime, IExceptionStorageLocator locator, IApplicationDescriptor descriptor, object unused1, object unused2, object unused3)
    {
      myLocator = locator;
    }

    public void Store(Exception exception)
    {
      try
      {
        Directory.CreateDirectory(myLocator.Folder);
        File.WriteAllText(Path.Combine(myLocator.Folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), exception.ReportText());
      }
      catch (IOException) { }
      catch (UnauthorizedAccessException) { }
    }
  }

  public class ExceptionReporting
  {
    private readonly IExceptionReportService myService;
    private readonly ITaskExecutor myExecutor;
    private readonly ExceptionManager myManager;
    private readonly IExceptionReportStrategy myStrategy;
    private readonly IExceptionReportDataProvider[] myProviders;

    public ExceptionReporting(IExceptionReportService service, ITaskExecutor executor, IExceptionReportDataProvider[] providers,
                              ExceptionManager manager, IExceptionReportStrategy strategy)
    {
      myService = service;
      myExecutor = executor;
      myManager = manager;
      myStrategy = strategy;
      myProviders = providers;
    }

    /// <summary>Whether exceptions are shown to the user rather than kept for submission.</summary>
    public static bool IsShowingExceptionsToUser { get; set; }

    public IDisposable AttachToLogger()
    {
      Logger.ExceptionLogged += OnException;
      return new Detach(() => Logger.ExceptionLogged -= OnException);
    }

    private void OnException(Exception exception)
    {
      foreach (var provider in myProviders.Concat(Composed<IExceptionReportDataProvider>()))
      {
        try { provider.ProvideExceptionData(exception); }
        catch (Exception e) { exception.AddData(provider.GetType().Name, "Failed: " + e.Message); }
      }
      if (Composed<IExceptionStorageBehavior>().All(behavior => behavior.StoreExceptions)) myManager.Store(exception);
      var trait = Composed<IExceptionReportingApplicationTrait>().FirstOrDefault();
      var strategy = trait == null || trait.OverrideDefaultExceptionReportStrategy == null ? myStrategy : trait.OverrideDefaultExceptionReportStrategy;
      var reportMode = trait == null || trait.OverrideModeReportExceptions == null ? Defines.IsModeReportExceptions : trait.OverrideModeReportExceptions.Value;
      if (reportMode && strategy.ShouldReport(exception)) myExecutor.ExecuteTask(() => myService.Report(exception));
    }

    /// <summary>The components of the kind the shell's container composed; none before it is composed.</summary>
    private static T[] Composed<T>()
    {
      var container = ComponentContainer.Current;
      return container == null || container.State != ComponentContainerState.READY ? new T[0] : container.GetComponents<T>().ToArray();
    }

    private sealed class Detach : IDisposable
    {
      private readonly Action myAction;
      public Detach(Action action) { myAction = action; }
      public void Dispose() { myAction(); }
    }
  }

  public static class ShellLessExceptionReporting
  {
    public static void CreateWithAppDescriptor(Lifetime lifetime, IApplicationDescriptor descriptor)
    {
      lifetime.AddDispose(new ExceptionReporting(new DefaultExceptionReportService(), SimpleTaskExecutor.Instance, new IExceptionReportDataProvider[0],
        new ExceptionManager(lifetime, new ProductExceptionStorageLocator(new AnyProductSettingsLocation(), descriptor, null), descriptor, null, null, null),
        new ReportAllExceptionReportStrategy()).AttachToLogger());
    }
  }
}

namespace JetBrains.UI.ExceptionReport
{
  using JetBrains.Application.ExceptionReport;

  /// <summary>Shows the user the exception's type and message and each block of data attached to it, under its heading;
  /// the stack trace stays in the stored report.</summary>
  public class MessageBoxExceptionReportService : IExceptionReportService
  {
    public void Report(Exception exception)
    {
      System.Windows.Forms.MessageBox.Show(exception.ReportText(false), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
    }
  }
}
