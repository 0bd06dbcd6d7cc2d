// Stand-in for the platform's exception reporting (JetBrains.Application.ExceptionReport, JetBrains.UI.ExceptionReport):
// reporters attached to the log store each logged exception in a folder and hand it to a report service.
using System;
using System.IO;
using JetBrains.Application.Env.Components;
using JetBrains.DataFlow;
using JetBrains.Application.Progress;
using JetBrains.Util.Logging;

namespace JetBrains.Application.ExceptionReport
{
  public interface IExceptionReportService { void Report(Exception exception); }
  public interface IExceptionReportStrategy { bool ShouldReport(Exception exception); }
  public interface IExceptionReportDataProvider { }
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

    public ExceptionManager(Lifetime lifetime, IExceptionStorageLocator locator, IApplicationDescriptor descriptor, object a, object b, object c)
    {
      myLocator = locator;
    }

    public void Store(Exception exception)
    {
      try
      {
        Directory.CreateDirectory(myLocator.Folder);
        File.WriteAllText(Path.Combine(myLocator.Folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), exception.ToString());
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

    public ExceptionReporting(IExceptionReportService service, ITaskExecutor executor, IExceptionReportDataProvider[] providers,
                              ExceptionManager manager, IExceptionReportStrategy strategy)
    {
      myService = service;
      myExecutor = executor;
      myManager = manager;
      myStrategy = strategy;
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
      myManager.Store(exception);
      if (myStrategy.ShouldReport(exception)) myExecutor.ExecuteTask(() => myService.Report(exception));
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
  public class MessageBoxExceptionReportService : JetBrains.Application.ExceptionReport.IExceptionReportService
  {
    public void Report(Exception exception)
    {
      System.Windows.Forms.MessageBox.Show(exception.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
    }
  }
}
