/*
 * Adds snapshot and view details to exception reports. When the current snapshot is a
 * PerformanceSnapshot, it lists sampling mode, time resolution and group count. It always names
 * the active tab and the current multi-view tab's view control.
 */
using System.Text;
using JetBrains.Application;
using JetBrains.Application.ExceptionReport;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.ViewingServices;
using JetBrains.dotTrace.ViewingServices.MultiView;

namespace JetBrains.dotTrace.Impl
{
  [ExceptionReportDataProvider]
  internal class StorageInfoExceptionReportDataProvider : IExceptionReportDataProvider
  {
    public string ProvideDescriptionLine(ExceptionData data)
    {
      var sb = new StringBuilder();

      var snapshotManager = Shell.Instance.GetComponent<ISnapshotManager>();
      var performanceSnapshot = snapshotManager.CurrentSnapshot.Value as PerformanceSnapshot;
      // With any other snapshot type, or no snapshot at all, this block is skipped and the text
      // starts at the view section.
      if (performanceSnapshot != null)
      {
        sb.Append("Snapshot properties: \n");
        sb.Append("is sampling: " + (performanceSnapshot.IsSamplingMode ? "yes" : "no") + ";  ");
        sb.Append("Measure Unit: " + performanceSnapshot.TimeResolution + ";  ");
        sb.Append("Sections #: " + performanceSnapshot.RawSnapshot.Groups.Length + ";  ");
      }

      var uiManager = Shell.Instance.GetComponent<IUIManager>();
      var multiViewTabManager = Shell.Instance.GetComponent<MultiViewTabManager>();

      var activeTab = uiManager.ActiveTab.Value;
      var currentTab = multiViewTabManager.GetCurrentTab();

      sb.Append("\nView properties: ");
      // The active tab's text and the current tab's view control are joined by "/" after the "Tab:
      // " label.
      sb.Append("Tab: " + activeTab.Text + "/" + currentTab.ViewControl);

      return sb.ToString();
    }
  }
}
