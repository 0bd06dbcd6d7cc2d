using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Env;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Components;
using JetBrains.dotTrace.Descriptors;
using JetBrains.dotTrace.Impl;
using JetBrains.dotTrace.Starter;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.UI.Application;

namespace Tests.Viewer
{
  /// <summary>Starts the viewer as ProgramHelper does, with the container composed without the licence checker,
  /// runs a test once the main window shows, then closes the window.</summary>
  internal sealed class ViewerUnderTest : IStandaloneApplicationBuilder
  {
    private readonly DotTraceApplicationBuilder myBuilder = new DotTraceApplicationBuilder();

    public ComponentContainer Container { get; private set; }
    public MainForm MainWindow { get; private set; }

    /// <summary>Set by a test that closes the main window itself, after it returns.</summary>
    public bool LeaveOpen { get; set; }

    /// <summary>Runs the action with internal mode on: only then are the internal commands in the action system.</summary>
    public static void InInternalMode(Action action)
    {
      Environment.SetEnvironmentVariable(JetBrains.Application.BuildScript.Application.Zones.Zones.InternalModeVariable, "1");
      try { action(); }
      finally { Environment.SetEnvironmentVariable(JetBrains.Application.BuildScript.Application.Zones.Zones.InternalModeVariable, null); }
    }

    /// <summary>Each run starts from a fresh settings file, in which the user has declined usage tracking (so that the
    /// consent form does not show), and from an empty usage record.</summary>
    public static void Run(Action<ViewerUnderTest> test, params string[] args)
    {
      RunFirstStart(test, args, "ActivityTrackingSettings.State=Denied");
    }

    /// <summary>Starts the viewer with no settings but those given.</summary>
    public static void RunFirstStart(Action<ViewerUnderTest> test, string[] args, params string[] settings)
    {
      System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(SettingsStore.File));
      System.IO.File.WriteAllLines(SettingsStore.File, settings);
      System.IO.File.Delete(JetBrains.Common.ActivityTracking.GoogleActivityTrackingMonitor.File);
      RunAgain(test, args);
    }

    /// <summary>Starts the viewer again, with the settings the last run left.</summary>
    public static void RunAgain(Action<ViewerUnderTest> test, params string[] args)
    {
      var viewer = new ViewerUnderTest();
      Exception failure = null;
      EventHandler onIdle = null;
      onIdle = (sender, e) =>
      {
        // A dialog shown at the start (the tracking consent form) is answered first.
        if (viewer.MainWindow == null || !viewer.MainWindow.Visible || Application.OpenForms.Cast<Form>().Any(f => f.Modal)) return;
        Application.Idle -= onIdle;
        try { test(viewer); }
        catch (Exception exception) { failure = exception; }
        if (!viewer.LeaveOpen || failure != null) viewer.MainWindow.Close();
      };
      Application.Idle += onIdle;
      CloseMessageBoxWhile(() => ProgramHelper.RunStandaloneApplication(args, viewer));
      Application.Idle -= onIdle;
      // Mono keeps the menu opened in this viewer (its handlers, the strip that takes the keys), which the next viewer of
      // this process would call.
      foreach (var name in new[] {"AppClicked", "AppFocusChange"}) typeof(ToolStripManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
      typeof(Application).GetField("keyboard_capture", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
      if (failure != null) throw new AggregateException(failure);
    }

    public T Get<T>() where T : class { return Container.GetComponent<T>(); }

    /// <summary>Registers a test's own components in the container before it composes.</summary>
    public static Action<ComponentContainer> Registering;

    /// <summary>Runs the message loop until the condition holds.</summary>
    public static void PumpUntil(Func<bool> condition, int milliseconds = 10000)
    {
      var end = DateTime.Now.AddMilliseconds(milliseconds);
      while (!condition() && DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
    }

    private static string ourLastMessage;

    /// <summary>While set, message boxes are left to the test that answers them.</summary>
    public static bool Answering;

    /// <summary>Runs the action, closing each message box it shows; the text of the last one.</summary>
    public static string CloseMessageBoxWhile(Action action)
    {
      ourLastMessage = null;
      var timer = new Timer {Interval = 50};
      timer.Tick += (sender, e) =>
      {
        if (Answering) return;
        foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
        {
          ourLastMessage = (string) box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
          box.Close();
        }
      };
      timer.Start();
      try { action(); }
      finally { timer.Dispose(); }
      return ourLastMessage;
    }

    public IApplicationDescriptor BuildApplicationDescriptor() { return myBuilder.BuildApplicationDescriptor(); }

    public IJetHost BuildApplicationHost(Lifetime lifetime, IApplicationDescriptor descriptor, HostCommandLine commandLine,
                                         IMainWindow mainWindow, ISplashController splashController)
    {
      MainWindow = (MainForm) mainWindow;
      Container = new ComponentContainer(lifetime, "DotTraceApplication");
      Container.Register(mainWindow);
      Container.Register(commandLine);
      Container.Register(splashController);
      if (Registering != null) Registering(Container);
      Container.Compose(type => type != typeof(MyLicenseCheckerComponent));
      var environment = new JetEnvironment(lifetime, JetEnvironmentConfiguration.CreateWithStandardConfigs("DotTraceApplication"), Container);
      environment.Products.Add(lifetime, descriptor);
      return new Host(environment);
    }

    private sealed class Host : IJetHost
    {
      public Host(JetEnvironment environment) { Environment = environment; }
      public JetEnvironment Environment { get; private set; }
    }
  }
}
