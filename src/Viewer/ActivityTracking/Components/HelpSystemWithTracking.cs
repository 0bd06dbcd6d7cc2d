/*
 * Shows help through the inherited help system and then, if a tracking manager was supplied,
 * reports the keyword as a help lookup. The help kind is not reported, and without a tracking
 * manager nothing beyond the base behaviour happens.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.Application;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Viewer.ActivityTracking.Components
{
    [ShellComponent]
    public class HelpSystemWithTracking : HelpSystem
    {
        [CanBeNull]
        private readonly IActivityTrackingManager myTrackingManager;

        public HelpSystemWithTracking(IEnumerable<IShowHelp> showhelps, [Optional, CanBeNull] IActivityTrackingManager trackingManager) : base(showhelps)
        {
            myTrackingManager = trackingManager;
        }

        public override void ShowHelp(string keyword, HelpKind kind)
        {
            base.ShowHelp(keyword, kind);
            if (myTrackingManager != null)
                myTrackingManager.TrackShowHelp(keyword);
        }
    }
}
