// Stand-in for the application platform's UI services (JetBrains.Application.*, JetBrains.UI.*, JetBrains.Util):
// the UI application, progress tasks run on the UI thread, message boxes, the logger component and the
// configuration markers the components carry.
using System;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.UI.Application;
using JetBrains.Util.Logging;

namespace JetBrains.Application
{
  public interface IForegroundProgressPresenter { }

  [ShellComponent]
  public class ForegroundProgressPresenter : IForegroundProgressPresenter { }

  /// <summary>Runs tasks with progress; here they run at once on the calling (UI) thread.</summary>
  [ShellComponent]
  public class UITaskExecutor
  {
    public UITaskExecutor() { SingleThreaded = new UI.Progress.UITaskExecutorRuns(); }
    public UI.Progress.UITaskExecutorRuns SingleThreaded { get; private set; }
  }
}

namespace JetBrains.Application.UI.Progress
{
  public enum TaskThreadAffinity { Main, IO_BOUND }

  public class UiTaskResult<T>
  {
    public UiTaskResult(T value) { Value = value; }
    public T Value { get; private set; }
  }

  public delegate UiTaskResult<T> UiTaskDelegate<T>(Lifetime lifetime, IProgressIndicator progress, IForegroundProgressPresenter presenter);

  public class UITaskExecutorRuns
  {
    public UITaskExecutorRuns() { }

    public UITaskExecutorRuns(TaskThreadAffinity affinity, IThreading threading, Components.IUIApplication application, Interop.NativeHook.IWindowsHookManager hooks,
                              Threading.WorkerThreadShop threads, IWin32Window owner, Action<object, object> onDone) { }

    /// <summary>
    /// The cancelable flag is not used and the result is always true, so callers never see a
    /// cancelled task; the platform's executor shows the progress and returns false when the task
    /// is cancelled.
    /// </summary>
    public bool ExecuteTask(string title, TaskCancelable cancelable, Action<IProgressIndicator> task)
    {
      Logger.LogMessage(LoggingLevel.VERBOSE, "Task: " + title);
      task(new NullProgressIndicator());
      return true;
    }
  }
}

namespace JetBrains.Application.UI.Components
{
  public interface IUIApplication
  {
    IMainWindow MainWindow { get; }
  }

  /// <summary>The UI application; the component is <see cref="JetBrains.UI.Application.UIApplication"/>.</summary>
  public class UIApplication : IUIApplication
  {
    public UIApplication(IMainWindow mainWindow) { MainWindow = mainWindow; }
    public IMainWindow MainWindow { get; private set; }
    public void OpenUri(Uri uri) { JetBrains.UI.Application.UriOpener.Open(uri.AbsoluteUri); }
  }
}

namespace JetBrains.Application.Interop.NativeHook
{
  public interface IWindowsHookManager { }

  [ShellComponent]
  public class WindowsHookManager : IWindowsHookManager { }
}

namespace JetBrains.Application.Threading
{
  [ShellComponent]
  public class WorkerThreadShop { }
}

namespace JetBrains.Application.Parts
{
  /// <summary>The catalogues of parts: one for each program assembly, listing its types (stubs/Options.cs).</summary>
  public interface IPartsCatalogueSet : System.Collections.Generic.IEnumerable<IPartsCatalogue> { }

  [ShellComponent]
  public class PartsCatalogueSet : System.Collections.Generic.List<IPartsCatalogue>, IPartsCatalogueSet
  {
    public PartsCatalogueSet() { AddRange(System.Linq.Enumerable.Select(System.Linq.Enumerable.GroupBy(Components.ComponentContainer.ProgramTypes(), t => t.Assembly), g => new PartsCatalogue(g))); }
  }
}

namespace JetBrains.Profiler.Host
{
  public interface IHostManager { }

  [ShellComponent]
  public class HostManager : IHostManager { }
}

namespace JetBrains.UI.StdApplicationUI
{
  public static class IMainWindowEx
  {
    public static IWin32Window TryGetActiveWindow(this IMainWindow mainWindow) { return (IWin32Window) Form.ActiveForm ?? mainWindow; }
  }

}

namespace JetBrains.Application.StdApplicationUI
{
  public static class MainWindowExtensions
  {
    public static IWin32Window TryGetPrimaryWindow(this IMainWindow mainWindow) { return mainWindow; }
    public static IntPtr TryGetPrimaryWindowHandle(this IMainWindow mainWindow) { return mainWindow == null ? IntPtr.Zero : mainWindow.Handle; }
  }
}

namespace JetBrains.Common.Util
{
  public static class ValidFilenameHelper
  {
    public static string BuildValidFileName(string name)
    {
      foreach (var c in System.IO.Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
      return name;
    }
  }
}

namespace JetBrains.Util
{
  /// <summary>Message boxes owned by the active window (or the given handle).</summary>
  public static class MessageBox
  {
    private static IWin32Window Owner(IntPtr handle)
    {
      return Control.FromHandle(handle) ?? Form.ActiveForm;
    }

    public static void ShowError(string text, string caption = "Error")
    {
      System.Windows.Forms.MessageBox.Show(Form.ActiveForm, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static bool ShowYesNo(string text, string caption, IntPtr owner)
    {
      return System.Windows.Forms.MessageBox.Show(Owner(owner), text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
    }

    /// <summary>True for yes, false for no, null for cancel.</summary>
    public static bool? ShowYesNoCancel(string text, string caption, IntPtr owner = default(IntPtr))
    {
      var result = System.Windows.Forms.MessageBox.Show(Owner(owner), text, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
      return result == DialogResult.Cancel ? (bool?) null : result == DialogResult.Yes;
    }

    public static void ShowInfo(string text, string caption = "Information")
    {
      System.Windows.Forms.MessageBox.Show(Form.ActiveForm, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
  }

  public interface ILogger
  {
    void Info(string message);
    void Warn(string message);
    void Error(string message);
    void Verbose(string message);
    void Trace(string message);
    void LogExceptionSilently(Exception exception);
  }

  /// <summary>The log as a component.</summary>
  [Application.ShellComponent]
  public class ComponentLogger : ILogger
  {
    public void Info(string message) { Logger.LogMessage(LoggingLevel.INFO, message); }
    public void Warn(string message) { Logger.LogMessage(LoggingLevel.WARN, message); }
    public void Error(string message) { Logger.LogMessage(LoggingLevel.ERROR, message); }
    public void Verbose(string message) { Logger.LogMessage(LoggingLevel.VERBOSE, message); }
    public void Trace(string message) { Logger.LogMessage(LoggingLevel.TRACE, message); }
    public void LogExceptionSilently(Exception exception) { Logger.LogMessage(LoggingLevel.ERROR, exception.ToString()); }
  }
}
