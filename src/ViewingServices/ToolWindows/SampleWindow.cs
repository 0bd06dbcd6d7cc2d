/*
 * Shows figures for the focused call in a tree view. The base class hands each data context it
 * gets to GetLines and puts the returned lines in its text box.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.Application.UI.ToolWindowManagement;

namespace JetBrains.dotTrace.ViewingServices.ToolWindows
{
  [ToolWindowDescriptor(Text = "Sample")]
  public class SampleWindowDescriptor : ToolWindowDescriptor
  {
  }

  /// <summary>The focused call's samples: its function, calls, time, own time (less its callees') and time per call.</summary>
  [ShellComponent]
  public class SampleWindow : TextToolWindow
  {
    public SampleWindow(Lifetime lifetime, ToolWindowManager manager, SampleWindowDescriptor descriptor)
      : base(lifetime, manager, descriptor)
    {
    }

    protected override IEnumerable<string> GetLines(IDataContext context)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      // Without a focused node, the window shows this single line.
      if (node == null) return new[] {"No call is focused"};
      var call = node.Data.Data;
      // Own time is the call's total less its children's totals: a 10 ms call with children of 3
      // and 4 ms owns 3 ms.
      var own = call.TotalTime - node.Data.Children.Sum(child => child.Data.TotalTime);
      // A call count of zero shows a dash, so nothing is divided by zero.
      return new[]
      {
        call.Name, "Calls: " + call.Calls, "Time: " + Milliseconds(call.TotalTime), "Own time: " + Milliseconds(own),
        "Time per call: " + (call.Calls > 0 ? Milliseconds(call.TotalTime / call.Calls) : "-")
      };
    }
  }

  [Action("Sample Window")]
  public class SampleWindowActionHandler : ActivateToolWindowActionHandler<SampleWindowDescriptor>
  {
  }
}
