// Stand-in for the platform's threading (JetBrains.Threading): work queued to the Windows Forms message loop
// of the thread that composed the program, and a guard that runs or queues work outside re-entrancy.
using System;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.DataFlow;

namespace JetBrains.Threading
{
  public interface IThreading
  {
    void Queue(Lifetime lifetime, string name, Action action);
    void Queue(string name, Action action);
    void ExecuteOrQueue(string name, Action action);
    void ExecuteOrQueue(Lifetime lifetime, string name, Action action);
    ReentrancyGuard ReentrancyGuard { get; }
  }

  [ShellComponent]
  public class WinFormsThreading : IThreading, IShellLocks
  {
    private readonly Control myMarshaller = new Control();

    public WinFormsThreading()
    {
      myMarshaller.CreateControl();
    }

    public void Queue(Lifetime lifetime, string name, Action action)
    {
      myMarshaller.BeginInvoke((MethodInvoker) (() => { if (!lifetime.IsTerminated) action(); }));
    }

    public void Queue(string name, Action action)
    {
      myMarshaller.BeginInvoke((MethodInvoker) (() => action()));
    }

    public void ExecuteOrQueue(string name, Action action)
    {
      if (myMarshaller.InvokeRequired) Queue(name, action);
      else action();
    }

    public ReentrancyGuard ReentrancyGuard { get { return ReentrancyGuard.Current; } }

    public void ExecuteOrQueue(Lifetime lifetime, string name, Action action)
    {
      if (myMarshaller.InvokeRequired) Queue(lifetime, name, action);
      else if (!lifetime.IsTerminated) action();
    }
  }

  public class ReentrancyGuard
  {
    [ThreadStatic] private static ReentrancyGuard ourCurrent;

    public static ReentrancyGuard Current { get { return ourCurrent ?? (ourCurrent = new ReentrancyGuard()); } }

    private bool myExecuting;

    public void Execute(string name, Action action)
    {
      action();
    }

    /// <summary>Runs the action unless the guard is already running one (a message pumped from inside it); says whether it ran.</summary>
    public bool TryExecute(string name, Action action)
    {
      if (myExecuting) return false;
      myExecuting = true;
      try { action(); }
      finally { myExecuting = false; }
      return true;
    }
  }

  public static class JetDispatcher
  {
    public static void PumpMessagesOnce() { System.Windows.Forms.Application.DoEvents(); }
  }
}

namespace JetBrains.Application
{
  /// <summary>The shell's locks; all the program's work runs on the message loop's thread.</summary>
  public interface IShellLocks { }
}

namespace JetBrains.Application.Progress
{
  public interface ITaskExecutor
  {
    void ExecuteTask(Action action);
  }

  public sealed class SimpleTaskExecutor : ITaskExecutor
  {
    public static readonly SimpleTaskExecutor Instance = new SimpleTaskExecutor();
    public void ExecuteTask(Action action) { action(); }
  }
}
