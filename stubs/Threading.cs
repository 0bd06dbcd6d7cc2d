// Stand-in for the platform's threading (JetBrains.Threading): work queued to the Windows Forms message loop
// of the thread that composed the program, and a guard that runs or queues work outside re-entrancy.
using System;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.Util.Logging;

namespace JetBrains.Application.Threading
{
  public static class IThreadingEx
  {
    public static void ExecuteOrQueue(this IThreading threading, string name, Action action) { threading.ExecuteOrQueue(name, action); }
  }
}

namespace JetBrains.Application
{
  public interface IThreading
  {
    void Queue(Lifetime lifetime, string name, Action action);
    void Queue(string name, Action action);
    /// <summary>Runs the action now, or queues it where another guarded action is running.</summary>
    void ExecuteOrQueue(string name, Action action);
    void ExecuteOrQueue(Lifetime lifetime, string name, Action action);
    JetBrains.Threading.ReentrancyGuard ReentrancyGuard { get; }
    JetBrains.Threading.JetDispatcher Dispatcher { get; }
  }

  [ShellComponent]
  public class WinFormsThreading : IThreading, IShellLocks
  {
    private readonly Control myMarshaller = new Control();

    public WinFormsThreading()
    {
      myMarshaller.CreateControl();
    }

    public JetBrains.Threading.ReentrancyGuard ReentrancyGuard { get { return JetBrains.Threading.ReentrancyGuard.Current; } }
    public JetBrains.Threading.JetDispatcher Dispatcher { get { return new JetBrains.Threading.JetDispatcher(myMarshaller); } }

    /// <summary>Runs the action later on the message loop, under the re-entrancy guard.</summary>
    public void Queue(Lifetime lifetime, string name, Action action)
    {
      myMarshaller.BeginInvoke((MethodInvoker) (() => { if (!lifetime.IsTerminated) Run(name, action); }));
    }

    public void Queue(string name, Action action)
    {
      myMarshaller.BeginInvoke((MethodInvoker) (() => Run(name, action)));
    }

    public void ExecuteOrQueue(string name, Action action)
    {
      if (!ReentrancyGuard.TryExecute(name, action)) Queue(name, action);
    }

    /// <summary>Runs the action now on the message loop's thread outside the re-entrancy guard, else queues it.</summary>
    public void ExecuteOrQueue(Lifetime lifetime, string name, Action action)
    {
      if (myMarshaller.InvokeRequired || !ReentrancyGuard.TryExecute(name, action)) Queue(lifetime, name, action);
    }

    private void Run(string name, Action action)
    {
      try { ReentrancyGuard.Execute(name, action); }
      catch (Exception e) { Logger.LogException("Queued action " + name, e); }
    }

  }
}

namespace JetBrains.Threading
{
  public class ReentrancyGuard
  {
    [ThreadStatic] private static ReentrancyGuard ourCurrent;
    private int myDepth;

    public static ReentrancyGuard Current { get { return ourCurrent ?? (ourCurrent = new ReentrancyGuard()); } }

    public void Execute(string name, Action action)
    {
      myDepth++;
      try { action(); }
      finally { myDepth--; }
    }

    public void AssertGuarded()
    {
      if (myDepth == 0) throw new InvalidOperationException("Must run under the re-entrancy guard");
    }

    /// <summary>Runs the action unless the guard is already running one (a message pumped from inside it); says whether it ran.</summary>
    public bool TryExecute(string name, Action action)
    {
      if (myDepth > 0) return false;
      Execute(name, action);
      return true;
    }

    /// <summary>Runs the action now, or once the running one is done.</summary>
    public void ExecuteOrQueue(string name, Action action)
    {
      if (!TryExecute(name, action)) System.Threading.SynchronizationContext.Current.Post(state => ExecuteOrQueue(name, action), null);
    }
  }

  public class JetDispatcher
  {
    private readonly Control myControl;

    public JetDispatcher(Control control) { myControl = control; }

    public static void PumpMessagesOnce() { System.Windows.Forms.Application.DoEvents(); }

    public void BeginInvoke(string name, Action action) { myControl.BeginInvoke((MethodInvoker) (() => action())); }

    public void AssertAccess()
    {
      if (myControl.InvokeRequired) throw new InvalidOperationException("Must run on the UI thread");
    }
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

namespace JetBrains.Application.Progress
{
  public enum TaskCancelable { Yes, No }

  public interface IProgressIndicator
  {
    string TaskName { get; set; }
  }

  public sealed class NullProgressIndicator : IProgressIndicator
  {
    public static readonly NullProgressIndicator Instance = new NullProgressIndicator();
    public static NullProgressIndicator Create() { return new NullProgressIndicator(); }
    public string TaskName { get; set; }
  }
}
