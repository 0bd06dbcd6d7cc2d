// Stand-in for the platform's application shutdown (JetBrains.Application.Environment): a shutdown request, or the
// main window closing, asks every close-up controller whether the application may close; when all agree, the
// shell's lifetime ends (its components' end actions run while the main window still lives) and the window closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.UI.Application;

namespace JetBrains.Application.Environment
{
  [ShellComponent]
  public class ApplicationShutdownRequests
  {
    public enum ShutdownErrorStatus { Ok = 0, Template = 1 }

    private readonly Lifetime myLifetime;
    private readonly Form myMainWindow;
    private readonly List<ApplicationCloseUpController> myControllers = new List<ApplicationCloseUpController>();

    public ApplicationShutdownRequests(Lifetime lifetime, IMainWindow mainWindow)
    {
      myLifetime = lifetime;
      myMainWindow = (Form) mainWindow;
      myMainWindow.FormClosing += OnClosing;
      lifetime.AddAction(() => myMainWindow.FormClosing -= OnClosing);
    }

    /// <summary>Closes the main window once the message in hand is done; the status becomes the exit code.</summary>
    public void ShutdownRequested(ShutdownErrorStatus status)
    {
      System.Environment.ExitCode = (int) status;
      myMainWindow.BeginInvoke(new Action(myMainWindow.Close));
    }

    internal void Add(Lifetime lifetime, ApplicationCloseUpController controller)
    {
      myControllers.Add(controller);
      lifetime.AddAction(() => myControllers.Remove(controller));
    }

    private void OnClosing(object sender, FormClosingEventArgs e)
    {
      e.Cancel = !myControllers.ToList().All(controller => controller.CanClose());
      if (!e.Cancel) myLifetime.Terminate();
    }
  }

  /// <summary>Asked whether the application may close when a shutdown is requested.</summary>
  public abstract class ApplicationCloseUpController
  {
    protected ApplicationCloseUpController(Lifetime lifetime, ApplicationShutdownRequests shutdownRequests)
    {
      shutdownRequests.Add(lifetime, this);
    }

    public abstract bool CanClose();
  }
}
