/*
 * Offers to export a snapshot held only in temporary storage before the application closes.
 * CloseControllerSettings holds an application-wide AskMore flag, which the constructor binds as a
 * live property. CanClose shows ExportOnExitConfirmationForm when the current snapshot is
 * temporary and AskMore is set. It saves the snapshot on Yes and writes the checkbox result back
 * to AskMore. It always returns true, so closing is never blocked.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.Environment;
using JetBrains.Application.Settings;
using JetBrains.Application.Settings.Store.Implementation;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.Annotations;
using JetBrains.dotTrace.Viewer.Impl;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Viewer.Components
{
  [SettingsKey(typeof(Missing), @"DotTraceViewerExportConfirmation")]
  public class CloseControllerSettings
  {
    /// <summary>
    /// Defaults to true, so the prompt appears until the user ticks the checkbox.
    /// </summary>
    [SettingsEntry(true, @"AskMore")] public readonly bool AskMore;
  }


  [ShellComponent]
  public class ViewerCloseUpController : ApplicationCloseUpController
  {
    readonly IMainWindow _mainWnd;
    readonly ISnapshotManager _mgr;
    readonly IProperty<bool> myAskMoreSetting;

    public ViewerCloseUpController(Lifetime lifetime, IMainWindow mainWnd,
      ApplicationShutdownRequests shutdowner, [NotNull] ISettingsStore settings,
      [NotNull] ISnapshotManager mgr) : base(lifetime, shutdowner)
    {
      _mainWnd = mainWnd;
      _mgr = mgr;
      var settingsStore = settings.BindToContextLive(lifetime, ContextRange.ApplicationWide);
      myAskMoreSetting = settingsStore.GetValueProperty(lifetime, (CloseControllerSettings s) => s.AskMore);
    }

    public override bool CanClose()
    {
      var snapshot = _mgr.CurrentSnapshot.Value;
      if (snapshot != null)
      {
        if (IsTempStorageFile(snapshot) && myAskMoreSetting.Value)
        {
          using (var confirmationForm = new ExportOnExitConfirmationForm())
          {
            var dlgRes = confirmationForm.ShowDialog(_mainWnd);
            if (dlgRes == DialogResult.Yes)
              _mgr.SaveSnapshotAs(snapshot);
            // Written after either button, so ticking the checkbox stops the prompt on later exits
            // even when nothing was exported.
            myAskMoreSetting.Value = !confirmationForm.IsDontShowAgainChecked;
          }
        }
      }
      return true;
    }

    static bool IsTempStorageFile(JetBrains.dotTrace.SnapShotApi.ISnapshot snapshot)
    {
      // A snapshot counts as temporary unless its index file extension contains "dtp". For
      // example, "dtp" gives false and no prompt, while any extension lacking those letters gives
      // true.
      return !snapshot.IndexFile.ExtensionNoDot.Contains("dtp");
    }
  }
}
