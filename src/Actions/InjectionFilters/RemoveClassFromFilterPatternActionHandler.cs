/*
 * Removes the class of the selected function from the line-by-line profiling filter. Update
 * enables the action only when the inherited CheckPreconditions succeeds and that class is
 * currently in the filter. Execute repeats the check, removes the class, and then refreshes the
 * snapshot view's tree.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.LineByLineScheduling;

namespace JetBrains.dotTrace.Actions.InjectionFilters
{
  [ActionHandler]
  public class RemoveClassFromFilterPatternActionHandler : LineLevelProfilingChecker, IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      FunctionSignature functionSignature;
      LineByLineScheduleManager lineByLineScheduleManager;

      // CheckPreconditions assigns both out values, and && short-circuits, so they are read only
      // when it returns true.
      return CheckPreconditions(context, out functionSignature, out lineByLineScheduleManager) && lineByLineScheduleManager.IsInLineByLineFilter(functionSignature.ClassSignature);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      FunctionSignature functionSignature;
      LineByLineScheduleManager lineByLineScheduleManager;
      if (CheckPreconditions(context, out functionSignature, out lineByLineScheduleManager))
      {
        lineByLineScheduleManager.RemoveClass(functionSignature.ClassSignature);
      }
      ISnapshotView view = context.GetData(PerformanceDataConstants.SnapshotView);
      view.UpdateTree();
    }
  }
}
