// Stand-in for the platform's internal mode and internal commands (JetBrains.Application.BuildScript.Application.Zones,
// JetBrains.UI.ActionSystem.Actions.Internal) and the COM running-object table (JetBrains.Interop.WinApi): the internal
// visibility zone is active when the environment variable VIEWER_INTERNAL_MODE is 1 (off by default), and a class
// whose zone marker requires an inactive zone, or an action marked internal outside internal mode, is left out of the
// action system; the settings store view, the focus monitor and the exception thrower; a running-object table that
// holds no entries here; the contracts of method metadata, signature trees and tree navigation that the program's own
// snapshot model implements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.Util.Logging;

namespace JetBrains.Application.BuildScript.Application.Zones
{
  public interface IZone { }

  /// <summary>The zone of the commands meant for the product's own developers.</summary>
  public interface IInternalVisibilityZone : IZone { }

  public interface IRequire<TZone> where TZone : IZone { }

  /// <summary>Puts a class, or the classes of a namespace (a marker class implementing <see cref="IRequire{TZone}"/>), into the zones named.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ZoneMarkerAttribute : Attribute
  {
    public ZoneMarkerAttribute(params Type[] zones) { Zones = zones; }
    public Type[] Zones { get; private set; }
  }

  public static class Zones
  {
    public const string InternalModeVariable = "VIEWER_INTERNAL_MODE";

    public static bool IsActive(Type zone)
    {
      return zone != typeof(IInternalVisibilityZone) || System.Environment.GetEnvironmentVariable(InternalModeVariable) == "1";
    }

    /// <summary>Whether all the zones the class's marker names, and those its namespace's marker requires, are active.</summary>
    public static bool IsIncluded(Type type)
    {
      var marker = (ZoneMarkerAttribute) Attribute.GetCustomAttribute(type, typeof(ZoneMarkerAttribute));
      var namespaceMarker = type.Assembly.GetType(type.Namespace + ".ZoneMarker");
      var required = namespaceMarker == null ? Type.EmptyTypes : namespaceMarker.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequire<>));
      return (marker == null || marker.Zones.All(IsActive)) && required.All(i => IsActive(i.GetGenericArguments()[0]));
    }
  }
}

namespace JetBrains.UI.ActionSystem.Actions.Internal
{
  using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

  /// <summary>Throws an exception and logs it, so that it is reported as any logged exception is.</summary>
  [ActionHandler("ThrowExceptionDotTrace"), InternalAction]
  public class ThrowExceptionAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return true; }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      try { throw new InvalidOperationException("Exception thrown on request (Throw Exception)"); }
      catch (Exception exception) { Logger.LogException(exception); }
      nextExecute();
    }
  }

  /// <summary>A window listing the stored settings, one "Class.Entry=value" a line.</summary>
  [JetBrains.Application.UI.ActionsRevised.Menu.Action("Settings Store View"), InternalAction]
  public class SettingsStoreViewAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return true; }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var store = context.GetComponent<SettingsStore>();
      var list = new ListBox {Dock = DockStyle.Fill, Name = "Settings", IntegralHeight = false};
      list.Items.AddRange(store.Values.OrderBy(pair => pair.Key).Select(pair => (object) (pair.Key + "=" + pair.Value)).ToArray());
      new Form {Text = "Settings Store", Name = "SettingsStoreView", ClientSize = new System.Drawing.Size(500, 300), Controls = {list}}.Show();
    }
  }

  /// <summary>A window naming the focused control (its name and type, and those of its parents) as the focus moves.</summary>
  [JetBrains.Application.UI.ActionsRevised.Menu.Action("Focus Monitor"), InternalAction]
  public class FocusMonitorAction : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return true; }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var label = new Label {Dock = DockStyle.Fill, Name = "Focused"};
      var form = new Form {Text = "Focus Monitor", Name = "FocusMonitor", ClientSize = new System.Drawing.Size(500, 120), Controls = {label}};
      var timer = new Timer {Interval = 200};
      timer.Tick += (sender, e) => label.Text = Describe(form);
      form.FormClosed += (sender, e) => timer.Dispose();
      timer.Start();
      form.Show();
    }

    private static string Describe(Form monitor)
    {
      var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != monitor && f.ContainsFocus);
      Control control = form;
      while (control is ContainerControl && ((ContainerControl) control).ActiveControl != null) control = ((ContainerControl) control).ActiveControl;
      var names = new List<string>();
      for (; control != null; control = control.Parent) names.Add(control.Name + " (" + control.GetType().Name + ")");
      return names.Count == 0 ? "No focused control" : string.Join(" < ", names);
    }
  }
}

namespace JetBrains.Interop.WinApi
{
  public static class Ole32Dll
  {
    public static int CreateBindCtx(int reserved, out IBindCtx context) { context = null; return 0; }
  }
}

namespace JetBrains.Interop.WinApi.Wrappers.RunningObjectTable
{
  public class RunningObject<T>
  {
    public IMoniker Moniker { get; set; }
    public T Object { get; set; }
  }

  /// <summary>The COM running-object table: there is none here, so it holds no entries.</summary>
  public static class RunningObjectTable
  {
    public static IList<RunningObject<T>> GetRunningObjects<T>() { return new List<RunningObject<T>>(); }
  }
}

namespace JetBrains.Common.Util.Metadata
{
  /// <summary>What a method of a signature tree shows: its id.</summary>
  public class MethodViewData
  {
    public MethodViewData(uint id) { Id = id; }
    public uint Id { get; private set; }
  }
}

namespace JetBrains.Common.Util.SignatureTree
{
  /// <summary>A namespace, class or method of a tree of signatures.</summary>
  public interface INamespaceTreeNode
  {
    string FullName { get; }
    bool IsLeaf { get; }
    bool IsClass { get; }
    IEnumerable<INamespaceTreeNode> Children { get; }
    Metadata.MethodViewData MethodViewData { get; }
  }
}

namespace JetBrains.UI.Controls.BaseItemControls
{
  /// <summary>Finds the nodes of a tree control that show an item.</summary>
  public interface ITreeNodeFinder { }

  /// <summary>Takes a tree control to the nodes a finder found for an item.</summary>
  public interface INavigatorController
  {
    void Navigate(object item, ITreeNodeFinder finder);
  }
}
