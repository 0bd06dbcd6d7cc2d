// Stand-in for the Visual Studio gateway (JetBrains.Common.DevenvGateway.Interface), which finds the running Visual Studio
// instances through the COM running-object table: there is none here, so it finds none. And the thread manager's
// executor on the user-interface thread, which the gateway is called on (JetBrains.Threading.ThreadManager).
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Application;
using JetBrains.DataFlow;

namespace JetBrains.Common.DevenvGateway.Interface
{
  /// <summary>A running Visual Studio.</summary>
  public interface IDevenvGatewayInstance
  {
    bool IsAlive { get; }
    bool HasProjectItem(string path);
    void OpenInEditor(string path, int line, int column);
  }

  public interface IDevenvGateway
  {
    /// <summary>The running Visual Studio instances, each usable while the lifetime lasts.</summary>
    IEnumerable<IDevenvGatewayInstance> GetIdeInstances(Lifetime lifetime);
  }

  [ShellComponent]
  public class DevenvGateway : IDevenvGateway
  {
    public IEnumerable<IDevenvGatewayInstance> GetIdeInstances(Lifetime lifetime)
    {
      return new IDevenvGatewayInstance[0];
    }
  }
}

namespace JetBrains.Threading
{
  public sealed class ThreadManager
  {
    private static ThreadManager ourInstance;

    private ThreadManager() { StaExecutor = new StaExecutor(); }

    /// <summary>The thread manager, made on the user-interface thread the first time it is asked for.</summary>
    public static ThreadManager Instance { get { return ourInstance ?? (ourInstance = new ThreadManager()); } }

    public StaExecutor StaExecutor { get; private set; }
  }

  /// <summary>Runs work on the user-interface thread: later on its message loop, or now and waiting for it.</summary>
  public sealed class StaExecutor
  {
    private readonly SynchronizationContext myContext = SynchronizationContext.Current ?? new System.Windows.Forms.WindowsFormsSynchronizationContext();
    private readonly Thread myThread = Thread.CurrentThread;

    public void BeginInvoke(string name, Action action)
    {
      myContext.Post(state => action(), name);
    }

    public void Invoke(string name, Action action)
    {
      if (Thread.CurrentThread == myThread) action();
      else myContext.Send(state => action(), name);
    }
  }
}
