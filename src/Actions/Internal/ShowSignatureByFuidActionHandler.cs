/*
 * Asks for a function id, builds a FunctionId from it and shows the snapshot's signature for that
 * function in an information box.
 */
using System;
using JetBrains.ActionManagement;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.Snapshot.Performance.Interface.Section.CallTree;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.TabRoots;
using JetBrains.Profiler.Snapshot.Interface.Section;
using JetBrains.Util;
using DataConstants = JetBrains.dotTrace.SnapShotApi.Performance.DataConstants;

namespace JetBrains.dotTrace.Actions.Internal
{
  [ActionHandler]
  public class ShowSignatureByFuidActionHandler : IActionHandler
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // The validator returns an error message for empty text and null for anything else.
      var form = context.GetComponent<PromptWinFormHelper>().GetForm("Enter Fuid", "Fuid", String.Empty, s => s.Length > 0 ? null : "The string must not be empty.");
      if (!form.ShowDialog()) return;

      // Only decimal unsigned text parses: "42" is accepted, while "0x2A" or "-1" show the error
      // box and stop.
      if (!uint.TryParse(form.Value, out var fuid))
      {
        MessageBox.ShowError("Can not parse Fuid from input string", "");
        return;
      }

      // The snapshot is cast to PerformanceSnapshot, so another snapshot type throws here.
      var snapshot = (PerformanceSnapshot) context.GetData(DataConstants.Snapshot);
      var callKey = FunctionId.Create(fuid);
      var signature = snapshot.GetSignature(callKey);
      MessageBox.ShowInfo(signature.ToString(), "");
    }
  }
}
