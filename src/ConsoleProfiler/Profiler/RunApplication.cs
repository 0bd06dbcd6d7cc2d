/*
 * Runs a whole console profiling session inside its constructor. It first registers automatic
 * answers to message boxes, then applies logging and update-check settings. Next it builds a
 * profile configuration and a DoneStrategy from either an XML-config command or a default-mode
 * command, or lists processes when attach has no target. It then adjusts core logging and the temp
 * path, and routes Ctrl+C to a signal. Finally it runs the profiler and sets the exit code unless
 * saving a snapshot failed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.Application.Updates;
using JetBrains.Common.Util;
using JetBrains.Common.Util.Shell.ConsoleHelpers;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.Interop.WinApi;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Util;
using BeatyBit.Armature.Main;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  [UsedImplicitly]
  public sealed class RunApplication
  {
    private const string DefaultExtensionWithDot = ".dtp";

    public RunApplication
      ([NotNull] ILogger logger,
       [NotNull] ConfigurationBuilder configurationBuilder,
       [NotNull] ConsoleProfilerRunner runner,
       [NotNull] ConsoleApplicationExitCode exitCodeController,
       [NotNull] CompactConsoleLogger consoleLogger,
       [Optional] IProfileOptions options)
    {
      if (logger == null) throw new ArgumentNullException("logger");
      if (configurationBuilder == null) throw new ArgumentNullException("configurationBuilder");
      if (exitCodeController == null) throw new ArgumentNullException("exitCodeController");
      if (consoleLogger == null) throw new ArgumentNullException("consoleLogger");

      using (var lifetimeDefinition = new TransientLifetime())
      {
        // The handler belongs to a lifetime disposed when this using block ends. OK-style and
        // unknown box types get IDOK, while retry, abort, and yes/no boxes get null.
        MessageBoxHandlers.AddHandler(lifetimeDefinition,
          (owner, text, caption, flags) =>
          {
            switch (flags & MessageBoxFlags.MB_TypeMask)
            {
              case MessageBoxFlags.MB_OKCANCEL:
                return DialogBoxCommandId.IDOK;
              case MessageBoxFlags.MB_RETRYCANCEL:
              case MessageBoxFlags.MB_CANCELTRYCONTINUE:
                return null;
              case MessageBoxFlags.MB_ABORTRETRYIGNORE:
                return null;
              case MessageBoxFlags.MB_YESNOCANCEL:
              case MessageBoxFlags.MB_YESNO:
                return null;
              default:
                return DialogBoxCommandId.IDOK;
            }
          });
        // Without options, only the message box handler is set up, and the constructor does
        // nothing more.
        if (options == null)
          return;

        // Console debug output is enabled only when no log file is given.
        if (FileSystemPathEx.IsNullOrEmpty(options.LogFile) && options.DebugLogging)
        {
          consoleLogger.Debug = options.DebugLogging;
        }

        if (!options.Command.NoCheckForUpdates)
        {
          UpdatesManager.CheckForConsoleUpdates(ProductDetails.DotTraceConsoleProfiler);
        }

        ProfileConfiguration config = null;
        DoneStrategy doneStrategy = null;

        var overwrite = options.Command.Overwrite;

        // Each mode branch below creates both the configuration and the DoneStrategy, so each is
        // non-null after the config check.
        var xmlMode = options.Command as IXmlModeCommand;
        var defaultMode = options.Command as IDefaultModeCommand;
        var takeSnapshotTimeout = TimeSpan.Zero;
        var transparentExitCodeOption = false;

        if (xmlMode != null)
        {
          config = configurationBuilder.BuildConfigurationFromXml(xmlMode.ConfigPath);
          doneStrategy = new DoneStrategy(xmlMode.StoreSnapshotLocation, options.CoreLogsDir,
            DefaultExtensionWithDot, overwrite);

          takeSnapshotTimeout = xmlMode.TakeSnapshotTimeout;
          transparentExitCodeOption = xmlMode.TransparentExitCodeOption;
        }
        else if (defaultMode != null)
        {
          // Attach with no process lists the running processes instead of attaching.
          if (defaultMode is IAttachCommand attach && attach.ProcessSpec == null)
          {
            // Reading the name of a process that exits during enumeration throws
            // InvalidOperationException, so that entry is skipped.
            foreach (var process in Process.GetProcesses())
              try { logger.Info("{0} {1}", process.Id, process.ProcessName); } catch (InvalidOperationException) { }
            exitCodeController.ExitCode = 0;
            return;
          }
          config = configurationBuilder.BuildConfigurationFromCommands(defaultMode);
          doneStrategy = new DoneStrategy(defaultMode.StoreSnapshotLocation, options.CoreLogsDir,
            DefaultExtensionWithDot, overwrite);

          takeSnapshotTimeout = defaultMode.TakeSnapshotTimeout;
          transparentExitCodeOption = defaultMode.TransparentExitCodeOption;
        }
        // Reached when the command is neither an XML-mode nor a default-mode command, or when the
        // builder returned null.
        if (config == null)
          throw new Exception("Invalid command line");

        if (options.DebugLogging)
        {
          // Turns on every core log category unless a mask is already set. CoreOptions of another
          // implementation type are left untouched.
          if (config.CoreOptions == null)
          {
            config.CoreOptions = new CoreOptions { CoreLogMask = CoreLogMask.All };
          }
          else
          {
            var coreOptions = config.CoreOptions as CoreOptions;
            if (coreOptions != null && coreOptions.CoreLogMask == null)
            {
              coreOptions.CoreLogMask = CoreLogMask.All;
            }
          }
        }

        // Unlike the log mask, this replaces any temp path already in the configuration.
        if (!FileSystemPathEx.IsNullOrEmpty(options.TempDirectory))
        {
          if (config.CoreOptions == null)
          {
            config.CoreOptions = new CoreOptions
            {
              CoreTempPath = options.TempDirectory.FileAccessPath
            };
          }
          else
          {
            var coreOptions = config.CoreOptions as CoreOptions;
            if (coreOptions != null)
            {
              coreOptions.CoreTempPath = options.TempDirectory.FileAccessPath;
            }
          }
        }

        var cancelKeySignal = new SimpleSignal("CtrlBreakSignal");
        Console.CancelKeyPress += (sender, args) =>
        {
          // Cancel keeps the console process alive, so Ctrl+C is turned into a signal the runner
          // can act on instead of ending the profiler.
          args.Cancel = true;
          logger.Trace($"CancelKeyPress received {args.SpecialKey}");
          cancelKeySignal.Fire(true);
        };

        logger.Info("Preparing to profile...");
        var exitCode = runner.RunProfiler(config, doneStrategy, takeSnapshotTimeout, cancelKeySignal);

        // After a failed snapshot save the exit code is left as it is, not set to success.
        if (doneStrategy.HasErrorsOnSavingSnapshot)
          return;

        // An exit code set earlier is kept. Otherwise, with propagate-exit-code a profiled app
        // that exits with 3 yields 3, and without it the result is 0.
        if (exitCodeController.ExitCode == null)
        {
          exitCodeController.ExitCode = transparentExitCodeOption
            ? exitCode
            : 0;
        }
      }
    }
  }
}
