// Stand-in for the shell's viewer-instance management (JetBrains.Common.Util.Shell.*): every running viewer keeps
// its remote properties in a file of a folder that all viewers on this machine read, and a snapshot is handed on
// to the viewer that holds it or to a new viewer process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Application
{
  public interface IRemotePropertyProvider
  {
    string GetValue(string propertyName);
  }

  [ShellComponent]
  public class RemoteInstancesManager : IDisposable
  {
    public static string Folder = Path.Combine(Path.GetTempPath(), "ProfilerViewerInstances");

    private readonly List<IRemotePropertyProvider> myProviders = new List<IRemotePropertyProvider>();
    private readonly List<KeyValuePair<string, Func<string>>> myProperties = new List<KeyValuePair<string, Func<string>>>();
    private readonly Timer myTimer = new Timer {Interval = 500};
    private readonly string myFile = Path.Combine(Folder, Process.GetCurrentProcess().Id + ".txt");

    public RemoteInstancesManager()
    {
      myTimer.Tick += (sender, args) => Publish();
      myTimer.Start();
      Publish();
    }

    public IDisposable AddRemotePropertyProvider(IRemotePropertyProvider provider)
    {
      myProviders.Add(provider);
      return new Disposable(() => myProviders.Remove(provider));
    }

    internal void Register(Lifetime lifetime, string name, Func<string> value)
    {
      var property = new KeyValuePair<string, Func<string>>(name, value);
      myProperties.Add(property);
      Publish();
      lifetime.AddAction(() => { myProperties.Remove(property); Publish(); });
    }

    /// <summary>The other running viewers (as <see cref="Instances"/>).</summary>
    public IEnumerable<RemoteInstance> OtherInstances { get { return Instances; } }

    /// <summary>The other running viewers.</summary>
    public IEnumerable<RemoteInstance> Instances
    {
      get
      {
        if (!Directory.Exists(Folder)) yield break;
        foreach (var file in Directory.GetFiles(Folder, "*.txt"))
        {
          int pid;
          if (file == myFile || !int.TryParse(Path.GetFileNameWithoutExtension(file), out pid)) continue;
          if (!IsRunning(pid)) { try { File.Delete(file); } catch (IOException) { } continue; }
          string[] lines;
          try { lines = File.ReadAllLines(file); } catch (IOException) { continue; }
          yield return new RemoteInstance(pid, lines.Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1)));
        }
      }
    }

    private static bool IsRunning(int pid)
    {
      try { return !Process.GetProcessById(pid).HasExited; }
      catch (ArgumentException) { return false; }
    }

    private void Publish()
    {
      var lines = myProperties.Select(p => p.Key).Distinct().Select(name => name + "=" + GetValue(name));
      try
      {
        Directory.CreateDirectory(Folder);
        // Written beside and moved over, so that a reader sees the old file or the new one whole.
        var beside = Path.ChangeExtension(myFile, ".tmp");
        File.WriteAllLines(beside, lines);
        if (File.Exists(myFile)) File.Replace(beside, myFile, null);
        else File.Move(beside, myFile);
      }
      catch (IOException e) { Logger.LogMessage(LoggingLevel.WARN, "Remote properties not published: " + e.Message); }
    }

    private string GetValue(string name)
    {
      foreach (var property in myProperties.Where(p => p.Key == name))
        return property.Value();
      return myProviders.Select(p => p.GetValue(name)).FirstOrDefault(v => v != null);
    }

    public void Dispose()
    {
      myTimer.Dispose();
      try { File.Delete(myFile); } catch (IOException) { }
    }

    public class RemoteInstance
    {
      private readonly Dictionary<string, string> myProperties;

      public RemoteInstance(int processId, Dictionary<string, string> properties) { ProcessId = processId; myProperties = properties; }

      public int ProcessId { get; private set; }

      public string GetValue(string name)
      {
        string value;
        return myProperties.TryGetValue(name, out value) ? value : null;
      }
    }

    private sealed class Disposable : IDisposable
    {
      private readonly Action myAction;
      public Disposable(Action action) { myAction = action; }
      public void Dispose() { myAction(); }
    }
  }
}

namespace JetBrains.Common.Util.Shell.Viewers.InstanceManager
{
  public static class RemoteInstancesManagerEx
  {
    /// <summary>Whether another running viewer holds the snapshot file.</summary>
    public static bool SnapshotAlreadyOpened(RemoteInstancesManager manager, FileSystemPath indexFile)
    {
      return HoldingInstance(manager, indexFile) != null;
    }

    public static RemoteInstancesManager.RemoteInstance HoldingInstance(RemoteInstancesManager manager, FileSystemPath indexFile)
    {
      return manager.Instances.FirstOrDefault(i => string.Equals(i.GetValue("SnapshotFullPath"), indexFile.FullPath, StringComparison.Ordinal));
    }
  }

  [ShellComponent]
  public class RemotePropertyRegistrator
  {
    private readonly RemoteInstancesManager myManager;

    public RemotePropertyRegistrator(RemoteInstancesManager manager) { myManager = manager; }

    public void Register(Lifetime lifetime, string name, Func<string> value) { myManager.Register(lifetime, name, value); }
  }
}

namespace JetBrains.Common.Util.Shell.ViewerHelpers
{
  /// <summary>Hands a snapshot on: to the viewer that holds it already, else to a new viewer process (as temporary where asked).</summary>
  [ShellComponent]
  public class OpenSnapshotUtil
  {
    private readonly RemoteInstancesManager myManager;

    public OpenSnapshotUtil(RemoteInstancesManager manager) { myManager = manager; }

    public void Open(FileSystemPath indexFile, bool isTemporary = false)
    {
      var holder = Viewers.InstanceManager.RemoteInstancesManagerEx.HoldingInstance(myManager, indexFile);
      if (holder != null)
      {
        Logger.LogMessage(LoggingLevel.INFO, indexFile.FullPath + " is open in viewer process " + holder.ProcessId);
        return;
      }
      var viewer = System.Reflection.Assembly.GetEntryAssembly().Location;
      var arguments = (isTemporary ? "/temporary " : "") + "\"" + indexFile.FullPath + "\"";
      if (Type.GetType("Mono.Runtime") != null) Process.Start("mono", "\"" + viewer + "\" " + arguments);
      else Process.Start(viewer, arguments);
    }
  }
}
