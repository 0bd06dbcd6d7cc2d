/*
 * Fills a text tool window from the data context's performance snapshot: its name, a blank line,
 * each environment key and value, the number of threads, then each direct child of the root with
 * its time and its share of the root's total, and finally the total. The action handler opens this
 * window.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ViewingServices.ToolWindows;
using JetBrains.Application.UI.ToolWindowManagement;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Overview.RealtimeChart
{
  [ToolWindowDescriptor(Text = "Snapshot Overview")]
  public class SnapshotOverviewDescriptor : ToolWindowDescriptor
  {
  }

  /// <summary>The current snapshot's environment, then its threads with their times and shares, and the total.</summary>
  [ShellComponent]
  public class SnapshotOverview : TextToolWindow
  {
    public SnapshotOverview(Lifetime lifetime, ToolWindowManager manager, SnapshotOverviewDescriptor descriptor)
      : base(lifetime, manager, descriptor)
    {
    }

    protected override IEnumerable<string> GetLines(IDataContext context)
    {
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      // With no snapshot in the context, the window shows this single line.
      if (snapshot == null) return new[] {"No snapshot"};
      var total = snapshot.Root.TotalTime;
      // Threads are the root's direct children, and each share is taken against the root's
      // TotalTime rather than the sum of the children.
      return new[] {snapshot.PresentableName, ""}
        .Concat(snapshot.Environment.Select(pair => pair.Key + ": " + pair.Value))
        .Concat(new[] {"", "Threads: " + snapshot.Root.Children.Count})
        .Concat(snapshot.Root.Children.Select(thread => "  " + thread.Name + ": " + Milliseconds(thread.TotalTime) + " (" + Percent(thread.TotalTime, total) + ")"))
        .Concat(new[] {"Total: " + Milliseconds(total)});
    }
  }

  [Action("Snapshot Overview")]
  public class SnapshotOverviewActionHandler : ActivateToolWindowActionHandler<SnapshotOverviewDescriptor>
  {
  }
}
