/*
 * The Open Snapshot command, always enabled and bound to Control+O in both shortcut schemes.
 * Execute shows the snapshot manager's open dialog and passes the chosen path to SnapshotOpener. A
 * null path opens nothing.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.dotTrace.Src.Viewer.Images;
using JetBrains.dotTrace.SnapshotsManagement;
using JetBrains.dotTrace.Viewer.Impl;
using JetBrains.UI.Icons;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.Actions.OpenActions
{
	[Action("Open Snapshot",
		Icon = typeof(DotTraceToolbarThemedIcons.OpenSnapshot),
		Id = 128,
		IdeaShortcuts = new[] { "Control+O" },
		VsShortcuts = new[] { "Control+O" })]
	public class OpenSnapshotAction : IExecutableAction
	{
		// A string id for the command, separate from the numeric Id 128 given in the Action
		// attribute.
		public const string Id = "OpenSnapshot";

        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
		{
            return true;
		}

        public void Execute(IDataContext context, DelegateExecute nextExecute)
		{
            ISnapshotManagerUi snapshotManager = context.GetComponent<ISnapshotManagerUi>();
            SnapshotOpener snapshotOpener = context.GetComponent<SnapshotOpener>();

            FileSystemPath path = snapshotManager.OpenSnapshotDialog();
		    if (path != null)
		    {
                snapshotOpener.Open(path, null, "int");
            }
		}
	}
}
