/*
 * Debug action that lists every readable entry of the Windows running object table, showing each
 * moniker's display name next to its object. The list is then written to the log and shown in an
 * information box.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Interop.WinApi;
using JetBrains.Interop.WinApi.Wrappers.RunningObjectTable;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class ShowRotActionHandler : IActionHandler
  {
    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var objects = RunningObjectTable.GetRunningObjects<object>();
      var builder = new StringBuilder();

      IBindCtx ctx;
      // One bind context is created before the loop and shared by every GetDisplayName call.
      Ole32Dll.CreateBindCtx(0, out ctx);

      foreach (var boundObject in objects)
      {
        try
        {
          string name;
          // Entries whose display name cannot be read for lack of access are skipped, so the list
          // can be shorter than the table.
          boundObject.Moniker.GetDisplayName(ctx, null, out name);

          builder.AppendLine(String.Format("{0} {1}", name, boundObject.Object));
        }
        catch (UnauthorizedAccessException)
        {
          // ignore
        }
      }

      string result = builder.ToString();

      Logger.LogMessage(result);

      MessageBox.ShowInfo(result);
    }

    #endregion
  }
}
