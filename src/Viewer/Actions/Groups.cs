/*
 * Declares the viewer's main menu, toolbar and submenu layout. Each group class lists its items as
 * constructor parameters in display order, and the action system reads those parameters to build
 * the menu, so the constructor bodies stay empty. A Separator parameter draws a divider at its
 * place. The product menu and toolbar groups are embedded at the start of the main menu and
 * toolbar, while the internal group is appended at the end. Two help actions open fixed help
 * topics, and a checkable action flips the zero-percent call filter and reports the change as a
 * usage action.
 */
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.StdApplicationUI.About;
using JetBrains.dotTrace.SnapShotViews.Performance.Actions;
using JetBrains.UI.ActionSystem.Actions;
using JetBrains.UI.ActionSystem.Actions.Internal;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.Application.Diagnostics;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.dotTrace.SnapShotViews.Performance.Actions.Folding;
using JetBrains.dotTrace.SubsystemsManagement.Integration.Components;
using JetBrains.SourceView.SourceViewUI.Actions;
using JetBrains.SourceView.WPF.ToolWindow;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.StdApplicationUI;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Application.UI.Options.Actions;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.UI.Shell;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.Starter.Actions;
using JetBrains.dotTrace.ViewingServices.ToolWindows;

namespace JetBrains.dotTrace.Viewer.Actions
{
    /// <summary>
    /// Appended as the last submenu of the main menu; the ZoneMarker leaves it out unless the
    /// internal visibility zone is active.
    /// </summary>
    [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "Intern&al", Id = 7013), ZoneMarker(typeof (IInternalVisibilityZone))]
    public class InternalGroup : IAction, IInsertLast<DotTraceMainMenuGroup>
    {
        public InternalGroup(dotTrace.Viewer.Actions.Internal.FindByNodeOffsetActionHandler findByNodeOffset, dotTrace.Viewer.Actions.Internal.OpenByNodeOffsetActionHandler openByNodeOffset, dotTrace.Viewer.Actions.Internal.DebugDumpFoldContentActionHandler debugDumpFoldContent, dotTrace.Viewer.Actions.Internal.DumpChildrenOffsetsActionHandler dumpChildrenOffsets, dotTrace.Viewer.Actions.Internal.ShowNodeSsCounterAction showNodeSsCounter, ThrowExceptionAction throwException, dotTrace.Viewer.Actions.Internal.DebugCheckSnapshotStructureActionHandler debugCheckSnapshotStructure, dotTrace.Viewer.Actions.Internal.DebugCheckSigtreeActionHandler debugCheckSigtree, dotTrace.Viewer.Actions.Internal.ToggleBacktracesModeActionHandler toggleBacktracesMode, dotTrace.Viewer.Actions.Internal.FlushAdjustmentsActionHandler flushAdjustments, SettingsStoreViewAction settingsStoreView, dotTrace.Viewer.Actions.Internal.CreateThreadTabActionHandler createThreadTab, dotTrace.Viewer.Actions.Internal.ShowSignatureByFuidActionHandler showSignatureByFuid, FocusMonitorAction focusMonitor)
        {
        }
    }

    /// <summary>
    /// Listed in ViewActionGroup as its navigation parameter, so it shows as a submenu inside View.
    /// </summary>
    [ActionGroup(ActionGroupInsertStyles.Submenu, Id = 4502, Text = "Navigate")]
    public class NavigateActionGroup : IAction
    {
        /// <summary>
        /// The same ShowHideZeroPercentActionHandler is listed here, in ViewActionGroup and on the
        /// main toolbar; all three read and flip one filter value, so their check marks always
        /// agree.
        /// </summary>
        public NavigateActionGroup(NavigateNextUnfilteredNodeAction nextUnfiltered, NavigatePrevUnfilteredNodeAction prevUnfiltered, Separator s1, NavigateNextInterestingNodeAction nextInteresting, NavigatePrevImportantNodeAction prevImportant, ShowHideZeroPercentActionHandler zeroPercent, Separator s2, Navigate2NextSiblingActionHandler nextSibling, Navigate2PrevSiblingActionHandler prevSibling, Navigate2SubtreeRootActionHandler subtreeRoot)
        {
        }
    }

    [ActionGroup(ActionGroupInsertStyles.Submenu, Id = 6370, Text = "&View")]
    public class ViewActionGroup : IAction
    {
        /// <summary>
        /// OpenSpecialGroup and NavigateActionGroup are submenus themselves, so they appear as
        /// nested entries at the top of View.
        /// </summary>
        public ViewActionGroup(OpenSpecialGroup opener, NavigateActionGroup navigation, Separator s1, Viewer.Actions.ShowHideZeroPercentActionHandler zeroPercent, Separator s2, FoldSelectionActionHandler foldSelection, FoldCalleesInPlainViewActionHandler foldCalleesInPlainView, QuickInfoActionHandler quickInfo, ShowOptionsAction options, DebugInfoActionHandler debugProps, Separator s3, SampleWindowActionHandler sampleWindow, SnapShotViews.Performance.Overview.RealtimeChart.SnapshotOverviewActionHandler overview, SourceViewWindowActionHandler sourceView, SubsystemBarWindowActionHandler subsystemBar)
        {
        }
    }

    /// <summary>
    /// The ampersand in Text marks the letter used as the menu access key.
    /// </summary>
    [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "&File", Id = 9322)]
    public class FileGroup : IAction
    {
        public FileGroup(OpenActions.OpenSnapshotAction openSnapshot, OpenActions.ExportSnapshotActionHandler saveSnapshot, OpenActions.CloseSnapshotActionHandler closeSnapshot, Separator sep1, DiffAction.CompareSnapshotsActionHandler compareSnapshots, Separator sep2, OpenActions.CloseProfilerActionHandler closeProfiler)
        {
        }
    }

    [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "Open in new tab", Id = 7988)]
    public class OpenSpecialGroup : IAction
    {
        public OpenSpecialGroup(SnapShotViews.Performance.Actions.OpenNewTabActionHandler openNewTab, SnapShotViews.Performance.Actions.OpenNewTabMergedActionHandler openNewTabMerged, SnapShotViews.Performance.Actions.OpenNewMultirootPublicFunctionsTabActionHandler openNewMultirootPublicFunctions)
        {
        }
    }

    [ActionGroup(ActionGroupInsertStyles.Submenu, Text = "&Edit", Id = 5147)]
    public class EditMenuGroup : IAction
    {
        public EditMenuGroup(SnapShotViews.Performance.Actions.AddFilterForNodeActionHandler addFilterForNode, SnapShotViews.Performance.AdjustTime.AdjustTimeGroupActionHandler adjustTimeGroup, Separator sep2, SnapShotViews.Performance.Actions.ClipboardActions.CopySignatureToClipboardActionHandler copySignature, SnapShotViews.Performance.Actions.ClipboardActions.CopySubtreeToClipboardActionHandler copySubtree, SnapShotViews.Performance.Bookmarks.BookmarkGroup bookmarkGroup, SnapShotViews.Performance.Actions.Search.FindFunctionByNameActionHandler finder, OpenFileInVisualStudioBaseActionHandler openFileInVisualStudio, Separator sep3, SnapShotViews.Performance.Actions.MarkAssemblyAsSystemActionHandler markAssemblyAsSystem)
        {
        }
    }

    /// <summary>
    /// License, feedback, product page and about come first, then help contents, then the log,
    /// split by the two separators.
    /// </summary>
    [ActionGroup(ActionGroupInsertStyles.Submenu, Id = 5683, Text = "&Help")]
    public class DotTraceHelpActionGroup : IAction
    {
        public DotTraceHelpActionGroup(ShowEnterLicenseAction license, SubmitFeedbackAction submitFeedback, ProductPageAction productPage, AboutBoxAction about, Separator s1, DotTraceHelpContentsAction contents, Separator s2, ShowLogAction showLog)
        {
        }
    }

    /// <summary>
    /// Embedded inserts the four submenus directly into the main menu in parameter order, and
    /// IInsertFirst puts them ahead of other groups placed there.
    /// </summary>
    [ActionGroup(ActionGroupInsertStyles.Embedded)]
    public class DotTraceProductMainMenuGroup : IAction, IInsertFirst<DotTraceMainMenuGroup>
    {
        public DotTraceProductMainMenuGroup(FileGroup file, EditMenuGroup edit, ViewActionGroup view, DotTraceHelpActionGroup help)
        {
        }
    }

    [ActionGroup(ActionGroupInsertStyles.Embedded)]
    public class DotTraceProductMainToolbarGroup : IAction, IInsertFirst<DotTraceMainToolbarGroup>
    {
        /// <summary>
        /// Same embedding for the toolbar: open, export and the zero-percent toggle come first.
        /// </summary>
        public DotTraceProductMainToolbarGroup(OpenActions.OpenSnapshotAction open, OpenActions.ExportSnapshotActionHandler save, ShowHideZeroPercentActionHandler zeroPercent)
        {
        }
    }

    [Application.UI.ActionsRevised.Menu.Action("Online Help", Id = 8657)]
    public class DotTraceHelpContentsAction : HelpAction
    {
        const string cIntroductionAddress = "Introduction";

        public DotTraceHelpContentsAction() : base(cIntroductionAddress)
        {}
    }

    [Application.UI.ActionsRevised.Menu.Action("Keyboard Shortcuts", Id = 7043)]
    public class DotTraceKeymapAction : HelpAction
    {
        const string cShortcutsAddress = "Reference__Keyboard_Shortcuts";

        public DotTraceKeymapAction() : base(cShortcutsAddress)
        {
        }
    }

    [Application.UI.ActionsRevised.Menu.Action("Show &Calls Consuming 0%", Id = 6902, Icon = typeof(DotTraceToolbarThemedIcons.ShowHideZeroPercent))]
    public class ShowHideZeroPercentActionHandler : ICheckableAction
    {
        /// <summary>
        /// Returns whether the action is enabled, which is only when the current snapshot view is a
        /// call-tree view.
        /// </summary>
        public bool Update(Application.DataContext.IDataContext context, CheckedActionPresentation presentation)
        {
            var view = context.GetData(dotTrace.SnapShotViews.Performance.PerformanceDataConstants.SnapshotView);
            var isCallTree = view is dotTrace.SnapShotViews.Performance.TreeViews.CallTreeViewBase;
            IFiltersManager mgr = context.GetComponent<IFiltersManager>();
            // Checked means zero-percent calls are shown, that is, the filter is off; outside a
            // call tree the box always reads as checked. Example: with the filter on in a call
            // tree, Checked is false and enabled is true; in any other view, Checked is true and
            // enabled is false.
            presentation.Checked = !mgr.FilterZeroPercent.Value || !isCallTree;
            return isCallTree;
        }

        public void Execute(Application.DataContext.IDataContext context)
        {
            IFiltersManager mgr = context.GetComponent<IFiltersManager>();
            // The flipped value is computed once and used for both the filter and the report, so
            // the reported text is the filter's new state: True means zero-percent calls are now
            // hidden.
            bool filterZeroPercent = !mgr.FilterZeroPercent.Value;
            mgr.FilterZeroPercent.SetValue(filterZeroPercent);

            // Without a component container in the context, the filter still changes; only the
            // report is skipped.
            var componentContainer = context.GetData(Application.DataContext.ApplicationDataConstants.ComponentContainerForFactoring);
            if(componentContainer != null)
              ActivityTrackingManagerHelper.TrackRunAction(componentContainer, "FilterZeroPercent", filterZeroPercent.ToString());
        }
    }
}
