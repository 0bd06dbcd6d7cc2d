/*
 * Debug action that asks the user for a call tree location typed as "offset/section" and loads the
 * function node stored there in the current snapshot. If a callee-view finder is available, it
 * finds the paths to that node and navigates to its method signature. The offset is parsed as
 * hexadecimal and the section as a decimal integer, so "1A0/3" means offset 416 in section 3.
 * Malformed input or a missing node ends with an error box.
 */
using System;
using System.Globalization;

using JetBrains.ActionManagement;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Signatures;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance.Find;
using JetBrains.Profiler.Snapshot.Performance.Interface.Section.CallTree;
using JetBrains.UI.CommonDialogs;
using JetBrains.Util;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  public class FindByNodeOffsetActionHandler : IActionHandler
  {
    #region Implementation of IActionHandler

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.GetData(DataConstants.Snapshot) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var form = new PromptWinForm("Find Function by Section Offset", "Offset/Section", String.Empty);
      if (form.ShowDialog())
      {
        // Any parts after the second slash are ignored, so "1A0/3/x" is read the same as "1A0/3".
        string[] offsets = form.Value.Split('/');
        if (offsets.Length < 2)
        {
          MessageBox.ShowError("Parameters are not parseable");
          return;
        }
        long offset;
        int sectionId;
        // NumberStyles.HexNumber accepts no "0x" prefix, so "0x1A0" fails to parse and reaches the
        // error box.
        bool offsetsOkay = long.TryParse(offsets[0], NumberStyles.HexNumber, null, out offset);
        bool sectionOkay = int.TryParse(offsets[1], out sectionId);
        if (!(offsetsOkay && sectionOkay))
        {
          MessageBox.ShowError("Parameters are not parseable");
          return;
        }

        var snapshot = (PerformanceSnapshot) context.GetData(DataConstants.Snapshot);
        CallTreeSectionOffset sectionOffsets = CallTreeSectionOffset.Construct(offset, sectionId);

        ICallTreeSectionNode node = snapshot.LoadFunctionNode(sectionOffsets);
        if (node == null)
        {
          MessageBox.ShowError("No such node with the goven offset");
          return;
        }

        // A direct cast, so a finder provider of any other type throws InvalidCastException
        // instead of yielding null.
        var finder = (CalleeViewTreeNodeFinder) context.GetData(UIModelDataConstants.FindBySigProvider);
        if (finder != null)
        {
          FunctionSignature methodSignature = snapshot.GetSignature(node.MethodId);
          // Paths are found first because Navigate is handed the same finder to use them.
          finder.FindPaths(node);
          context.GetData(UIModelDataConstants.NavigatorProvider).Navigator.Navigate(methodSignature, finder);
        }
      }
    }

    #endregion
  }
}
