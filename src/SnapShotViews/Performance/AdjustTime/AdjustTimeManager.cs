using System.Globalization;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Progress;
using JetBrains.dotTrace.SnapShotApi.Components;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Persistence;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.SnapShotViews.Performance.AdjustTime
{
  /// <summary>Adjusts the time of calls: asks the user for the ratio of the measured own time that a call (or every
  /// call of its function) takes, sets it in the snapshot's <see cref="GainManager"/>, and has the view show the new times.</summary>
  public class AdjustTimeManager
  {
    private readonly GainManager myGainManager;
    private readonly UITaskExecutor myExecutor;
    private readonly IMainWindow myMainWindow;
    private readonly HelpSystem myHelp;
    private readonly IWindowBranding myWindowBranding;

    public AdjustTimeManager(GainManager gainManager, UITaskExecutor uiTaskExecutor, IMainWindow mainWindow, HelpSystem help, IWindowBranding windowBranding)
    {
      myGainManager = gainManager;
      myExecutor = uiTaskExecutor;
      myMainWindow = mainWindow;
      myHelp = help;
      myWindowBranding = windowBranding;
    }

    public GainManager GainManager { get { return myGainManager; } }

    public virtual void AdjustTimeOneInstance(ICallTreeNode<IMeasureNode> node, IState state)
    {
      AskAndAdjust(node, state, true);
    }

    public virtual void AdjustTimeAllInstances(ICallTreeNode<IMeasureNode> node, IState state)
    {
      AskAndAdjust(node, state, false);
    }

    /// <summary>Restores the measured time of the call and of its function's calls.</summary>
    public virtual void Restore(ICallTreeNode<IMeasureNode> node)
    {
      myGainManager.RemoveGain(node);
    }

    public virtual void RemoveAdjustmentsUnderNode(ICallTreeNode<IMeasureNode> root)
    {
      myGainManager.RemoveGainsUnder(root);
    }

    /// <summary>Restores the measured times of the functions of the call's class.</summary>
    public virtual void __RestoreWholeClass(ICallTreeNode<IMeasureNode> node)
    {
      var type = ClassOf(node.Signature.ToString());
      myGainManager.RemoveFunctionGains(function => ClassOf(function.Signature) == type);
    }

    /// <summary>Restores the measured time of every call of the call's function.</summary>
    public virtual void __RestoreById(ICallTreeNode<IMeasureNode> node)
    {
      myGainManager.RemoveFunctionGains(function => function == ((CallTreeNode) node).Function);
    }

    /// <summary>Sets the ratio of the call's own time (of this call, or of all calls of its function), the adjustments made
    /// before removed first where asked, and has the view show the new times.</summary>
    public virtual void __DoAdjust(ICallTreeNode<IMeasureNode> node, IState state, ICallTreeNode<IMeasureNode> parent, ICallTreeNode<IMeasureNode> viewRoot, float ratio,
      bool isSingleInstance, bool isClass, bool needToRemoveOldData, bool isScopeTree, bool isFixedParent)
    {
      Adjust(node, state, ratio, isSingleInstance, needToRemoveOldData);
    }

    private void AskAndAdjust(ICallTreeNode<IMeasureNode> node, IState state, bool isSingleInstance)
    {
      var ratio = AskRatio(node, isSingleInstance);
      if (ratio != null) Adjust(node, state, ratio.Value, isSingleInstance, false);
    }

    private void Adjust(ICallTreeNode<IMeasureNode> node, IState state, double ratio, bool isSingleInstance, bool needToRemoveOldData)
    {
      myExecutor.SingleThreaded.ExecuteTask("Adjusting time", TaskCancelable.No, progress =>
      {
        if (needToRemoveOldData) myGainManager.RemoveGain(node);
        myGainManager.SetGain(node, ratio, !isSingleInstance);
      });
    }

    private static string ClassOf(string signature)
    {
      var name = signature.Split('(')[0];
      return name.Contains(".") ? name.Substring(0, name.LastIndexOf('.')) : "";
    }

    /// <summary>Asks the percentage of the measured own time; null when the user cancels.</summary>
    private double? AskRatio(ICallTreeNode<IMeasureNode> node, bool isSingleInstance)
    {
      using (var form = new Form {Text = "Adjust Time", Name = "AdjustTimeForm", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
        ClientSize = new System.Drawing.Size(460, 100), Icon = myWindowBranding.WindowIcon.Value, ShowInTaskbar = false})
      {
        var percent = new NumericUpDown {Name = "Percent", Dock = DockStyle.Top, Minimum = 0, Maximum = 10000, DecimalPlaces = 1, Value = 100};
        var ok = new Button {Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right};
        var cancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right};
        form.Controls.Add(percent);
        form.Controls.Add(new Label {Dock = DockStyle.Top, Height = 36, Text = string.Format(CultureInfo.InvariantCulture,
          "Own time of {0} '{1}', in % of the measured time:", isSingleInstance ? "this call of" : "all calls of", node.Data.Name)});
        form.Controls.Add(new Panel {Dock = DockStyle.Bottom, Height = 28, Controls = {ok, cancel}});
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        if (form.ShowDialog(myMainWindow) != DialogResult.OK) return null;
        return (double) percent.Value / 100;
      }
    }
  }
}
