/*
 * Starts the standalone application. A lifetime is defined for the whole run and terminated when
 * it ends, even if startup throws. Exception reporting is set up in two stages: first a basic
 * message-box reporter, then, once the application descriptor is built, one based on the
 * descriptor. After that come the splash screen and a hidden main form, the color table overrides
 * and the application host, and finally the WinForms message loop on the main form. The exit code
 * is 0 after the loop ends and 1 when the wrapped startup yields null.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.CommandLine;
using JetBrains.Application.ExceptionReport;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Impl;
using JetBrains.dotTrace.UI;
using JetBrains.Application.Components;
using JetBrains.Threading;
using JetBrains.UI.ExceptionReport;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.Starter
{
    public static class ProgramHelper
    {
        /// <summary>
        /// Runs main with a fresh lifetime nested in the eternal one and returns its result. The
        /// finally block terminates that lifetime inside a reentrancy guard, so everything bound to
        /// it is released whether main returns or throws.
        /// </summary>
        private static TRetVal MainUsing<TRetVal>([InstantHandle, NotNull] Func<Lifetime, TRetVal> main)
        {
            if (main == null)
                throw new ArgumentNullException("main");

            var def = Lifetimes.Define(EternalLifetime.Instance, "MainUsing");
            try
            {
                return main(def.Lifetime);
            }
            finally
            {
                ReentrancyGuard.Current.Execute("MainUsing", () => def.Terminate());
            }
        }

        /// <summary>
        /// The early reporter shows exceptions in message boxes, stores them under a temp folder
        /// named "dotTrace" and reports every exception. It is attached to the logger and disposed
        /// with the lifetime.
        /// </summary>
        private static void Init_ExceptionReporter_NoAppDescriptor([NotNull] Lifetime lifetime)
        {
            if (lifetime == null)
                throw new ArgumentNullException("lifetime");

            lifetime.AddDispose(new ExceptionReporting(new MessageBoxExceptionReportService(),
                                              SimpleTaskExecutor.Instance,
                                              EmptyArray<IExceptionReportDataProvider>.Instance,
                                              new ExceptionManager(lifetime,
                                                                   new TempFolderExceptionStorageLocator("dotTrace"),
                                                                   null,
                                                                   null,
                                                                   null,
                                                                   null),
                                              new ReportAllExceptionReportStrategy()).AttachToLogger());
        }

        private static void Init_ExceptionReporter_WithAppDescriptor([NotNull] Lifetime lifetime,
                                                                     [NotNull] IApplicationDescriptor appDescriptor)
        {
            if (lifetime == null)
                throw new ArgumentNullException("lifetime");
            if (appDescriptor == null)
                throw new ArgumentNullException("appDescriptor");

            // If exceptions are not already being shown to the user, a reporter is installed that
            // stores reports in the product's settings location and submits none. Otherwise a
            // shell-less reporter is created, and only when the descriptor has an issue tracker.
            if (!ExceptionReporting.IsShowingExceptionsToUser)
            {
                lifetime.AddDispose(new ExceptionReporting(new DefaultExceptionReportService(),
                                              SimpleTaskExecutor.Instance,
                                              EmptyArray<IExceptionReportDataProvider>.Instance,
                                              new ExceptionManager(lifetime,
                                                                   new ProductExceptionStorageLocator(
                                                                       new JetBrains.Application.Env.Components.AnyProductSettingsLocation(),
                                                                       appDescriptor, null),
                                                                   appDescriptor,
                                                                   null,
                                                                   null,
                                                                   null),
                                              new SubmitNothingExceptionReportStrategy()).AttachToLogger());
            }
            else
            {
                if (appDescriptor.IssueTracker != null)
                    ShellLessExceptionReporting.CreateWithAppDescriptor(lifetime, appDescriptor);
            }
        }

        public static int RunStandaloneApplication(string[] args, [NotNull] IStandaloneApplicationBuilder builder)
        {
            // The lambda returns 0 when the message loop ends; the int? result is mapped so that
            // null gives exit code 1.
            int? result = MainUsing(lifetime => Logger.Catch(() =>
                    {
                        // Verbose file logging and exception reporting are switched on before
                        // anything else, so failures in the rest of startup are recorded.
                        Logger.IsLoggingEnabled = true;
                        Logger.FileLoggingLevel = LoggingLevel.VERBOSE;
                        // report exceptions from now
                        Defines.IsModeReportExceptions = true;
                        Init_ExceptionReporter_NoAppDescriptor(lifetime);

                        // Every later step (the splash screen, main form, second reporter and
                        // host) needs the descriptor built here.
                        IApplicationDescriptor appDescriptor = builder.BuildApplicationDescriptor();

                        SplashController splashController = new SplashController(appDescriptor.ProductIcon, resources.images.Images.splash);

                        // Processes pending window messages once, after the splash controller is
                        // created and before the main form is built.
                        JetDispatcher.PumpMessagesOnce();

                        // The form starts hidden and maximized; 640 by 480 is only its size when
                        // not maximized.
                        MainForm mainWindow = new MainForm
                                                  {
                                                      Visible = false,
                                                      Text = appDescriptor.ProductName,
                                                      Size = new System.Drawing.Size(640, 480),
                                                      WindowState = System.Windows.Forms.FormWindowState.Maximized,
                                                      Icon = appDescriptor.ProductIcon
                                                  };
                        System.Windows.Forms.Application.EnableVisualStyles();

                        // The second reporter is added alongside the first; both stay attached
                        // until the lifetime is terminated.
                        Init_ExceptionReporter_WithAppDescriptor(lifetime, appDescriptor);

                        CommonControls.VsSpecialColorTable.OverrideUseBaseColorTable = false;
                        CommonControls.VsSpecialColorTable.ColorTable[CommonControls.VsSpecialColorTable.KnownColors.TabSelectedGradientBegin] = DotTraceColorTable.GeneralBackgroundTabsColor;
                        // The host is built inside a reentrancy guard named "ShellStartup", with
                        // the command line resolved against the current directory.
                        ReentrancyGuard.Current.Execute("ShellStartup", () =>
                        {
                            builder.BuildApplicationHost(lifetime, appDescriptor,
                                                           new HostCommandLine(FileSystemUtil.GetCurrentDirectory(), args),
                                                           mainWindow, splashController);
                        });

                        // Blocks in the message loop until the main form closes; only then does
                        // the lambda return 0 and MainUsing terminate the lifetime.
                        System.Windows.Forms.Application.Run(mainWindow);
                        return 0;
                    }));


            return result == null ? 1 : result.Value;
        }
    }
}
