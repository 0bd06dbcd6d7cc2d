/*
 * Gives the snapshot-based layout manager base class its layout names and its initial window
 * state. The constructor passes in the current layout mode stream from TabLayoutModeSelector,
 * which chooses among the opened, empty and invalid-snapshot layouts returned by the three
 * properties. Each property returns a resource string.
 */
using System.Windows;
using JetBrains.Application;
using JetBrains.Application.Environment.Components;
using JetBrains.Application.Threading;
using JetBrains.Common.UI.Shell.Standalone.TabLayout;
using JetBrains.DataFlow;
using JetBrains.dotTrace.resources;

namespace JetBrains.dotTrace.Viewer.Components.TabLayout
{
  [ShellComponent]
  public class DotTraceLayoutSettingsManager : SnapshotBasedLayoutSettingsManager
  {
    public DotTraceLayoutSettingsManager(Lifetime lifetime, ProductSettingsLocation settingsLocation,
      TabLayoutModeSelector modeSelector, IThreading threading)
      : base(lifetime, settingsLocation, modeSelector.CurrentLayoutMode, threading)
    {
    }

    protected override string DefaultLayout
    {
      get { return DotTraceResources.SnapshotOpened; }
    }

    protected override string EmptyLayout
    {
      get { return DotTraceResources.Empty; }
    }

    protected override string InvalidSnapshotLayout
    {
      get { return DotTraceResources.InvalidSnapshot; }
    }

    /// <summary>
    /// The main window opens maximized whichever layout is in effect.
    /// </summary>
    public override WindowState DefaultWindowState
    {
      get { return WindowState.Maximized; }
    }
  }
}
