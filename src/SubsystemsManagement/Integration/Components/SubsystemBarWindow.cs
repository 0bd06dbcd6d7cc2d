using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.ViewingServices.ToolWindows;
using JetBrains.Application.UI.ToolWindowManagement;

namespace JetBrains.dotTrace.SubsystemsManagement.Integration.Components
{
  [ToolWindowDescriptor(Text = "Subsystems")]
  public class SubsystemBarWindowDescriptor : ToolWindowDescriptor
  {
  }

  /// <summary>The time of the active view split by subsystem: each call's own time (less its callees') goes to the system
  /// modules where its function's module is one, else to the user's code.</summary>
  [ShellComponent]
  public class SubsystemBarWindow : TextToolWindow
  {
    public SubsystemBarWindow(Lifetime lifetime, ToolWindowManager manager, SubsystemBarWindowDescriptor descriptor)
      : base(lifetime, manager, descriptor)
    {
    }

    protected override IEnumerable<string> GetLines(IDataContext context)
    {
      var view = context.GetData(PerformanceDataConstants.SnapshotView);
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      if (view == null || snapshot == null) return new[] {"No view"};
      var modules = snapshot.ComponentContainer.GetComponent<SystemModulesSnapshotComponent>();
      var times = new Dictionary<bool, double> {{true, 0}, {false, 0}};
      var calls = new Stack<ICallTreeNode<IMeasureNode>>(new[] {view.Root});
      while (calls.Count > 0)
      {
        var call = calls.Pop();
        var function = snapshot.GetFunction(call.Data.FunctionId);
        if (function != null)
          times[!modules.IsMyCode(call.Data.FunctionId)] += System.Math.Max(0, call.Data.TotalTime - call.Children.Sum(c => c.Data.TotalTime));
        foreach (var child in call.Children) calls.Push(child);
      }
      var total = times[true] + times[false];
      return new[] {Bar("System", times[true], total), Bar("User code", times[false], total)};
    }

    /// <summary>A subsystem's line: a bar of up to 20 characters as long as its share, its share and its time.</summary>
    private static string Bar(string name, double time, double total)
    {
      var length = total > 0 ? (int) System.Math.Round(time * 20 / total) : 0;
      return string.Format("{0,-10}{1,-21}{2} {3}", name, new string('#', length), Percent(time, total), Milliseconds(time));
    }
  }

  [Action("Subsystem Bar")]
  public class SubsystemBarWindowActionHandler : ActivateToolWindowActionHandler<SubsystemBarWindowDescriptor>
  {
  }
}
