/*
 * A shell component whose constructor null-checks its inputs and queues one task, bound to the
 * lifetime, for the threading service. That task disposes the splash screen and then shows and
 * activates the main window.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotTrace.UI;
using JetBrains.Threading;
using JetBrains.Util;

namespace JetBrains.dotTrace.Starter
{
    [ShellComponent]
    public class RunApplication
    {
        public RunApplication([NotNull] Lifetime lifetime,
                              [NotNull] IThreading threading,
                              [NotNull] ICommandLine commandLine,
                              [NotNull] IWinFormsMainWindow mainWindow,
                              [NotNull] ISplashController splashController)
        {
            if (lifetime == null)
                throw new ArgumentNullException("lifetime");
            if (threading == null)
                throw new ArgumentNullException("threading");
            if (commandLine == null)
                throw new ArgumentNullException("commandLine");
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");
            if (splashController == null)
                throw new ArgumentNullException("splashController");


            // The work is queued rather than run in the constructor. The splash screen is disposed
            // before ShowAndActivate, so it is gone by the time the main window appears.
            threading.Queue(lifetime, "Run Application", () =>
                                                             {
                                                                 splashController.Dispose();

                                                                 mainWindow.ShowAndActivate();
                                                                 // The snapshot the command line names is opened by DotTraceCommandLineParser.
                                                             });
        }

    }
}
