/*
 * Toggles whether the assembly of the selected call-stack function is treated as a system module
 * whose functions are filtered. Update shows the action only for a performance snapshot with a
 * processable node that has a module path, and it sets the menu text from the module's current
 * state. Execute cycles the module's state inside one options transaction. An unknown module is
 * added to its found category or to a user-defined group, a disabled module is enabled, and an
 * enabled module is removed.
 */
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SystemModulesOptionsManager;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions
{
  [Action("Mark Assembly as System")]
  public class MarkAssemblyAsSystemActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      PerformanceSnapshot snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      if (snapshot == null)
      {
        return false;
      }

      ICallTreeNode<IMeasureNode> callTreeNode = context.GetData(Model.DataConstants.CallStackNodeProvider);
      if (callTreeNode == null)
      {
        return false;
      }

      if (NodeLogic.FId(callTreeNode).IsProcessable() == false)
      {
        return false;
      }

      if (FileSystemPathEx.IsNullOrEmpty(callTreeNode.Signature.ModulePath))
      {
        return false;
      }

      SystemModulesOptionsManager.SystemModulesOptionsManager systemModulesOptionsManager = context.GetComponent<SystemModulesOptionsManager.SystemModulesOptionsManager>();
      // Modules are keyed by file name without extension, while the menu text shows the full file
      // name. For example, a path ending in Foo.dll is looked up as Foo and shown as Foo.dll.
      string filename = callTreeNode.Signature.ModulePath.Name;
      string moduleName = callTreeNode.Signature.ModulePath.NameWithoutExtension;
      // Only a module that is both listed and enabled gets the "Don't filter" text. A listed but
      // disabled module shows "Filter", which matches Execute enabling it.
      if (systemModulesOptionsManager.HasModule(moduleName) && systemModulesOptionsManager.EnabledModule(moduleName))
      {
        presentation.Text = string.Format("Don't filter functions from assembly '{0}'", filename);
      }
      else
      {
        presentation.Text = string.Format("Filter functions from assembly '{0}'", filename);
      }
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      PerformanceSnapshot snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      if (snapshot == null)
      {
        return;
      }

      ICallTreeNode<IMeasureNode> callTreeNode = context.GetData(Model.DataConstants.CallStackNodeProvider);
      if (callTreeNode == null)
      {
        return;
      }

      if (FileSystemPathEx.IsNullOrEmpty(callTreeNode.Signature.ModulePath))
      {
        return;
      }

      ISnapshotView snapshotView = context.GetData(PerformanceDataConstants.SnapshotView);
      if (snapshotView == null)
      {
        return;
      }

      SystemModulesOptionsManager.SystemModulesOptionsManager systemModulesOptionsManager = context.GetComponent<SystemModulesOptionsManager.SystemModulesOptionsManager>();
      string moduleName = callTreeNode.Signature.ModulePath.NameWithoutExtension;
      // A module not found in any category is placed in the "User-defined Group" category when it
      // is added.
      string categoryName = systemModulesOptionsManager.TryFindCategoryByName(moduleName) ?? "User-defined Group";

      // All changes happen between StartTransaction and CommitTransaction, and each Execute runs
      // exactly one of enable, remove or add.
      systemModulesOptionsManager.StartTransaction();
      if (systemModulesOptionsManager.HasModule(moduleName))
      {
        if (!systemModulesOptionsManager.EnabledModule(moduleName))
        {
          systemModulesOptionsManager.EnableModule(moduleName, true);
        }
        else
        {
          systemModulesOptionsManager.RemoveModule(moduleName);
        }
      }
      else
      {
        systemModulesOptionsManager.AddModule(categoryName, moduleName);
      }
      systemModulesOptionsManager.CommitTransaction();
    }
  }
}
