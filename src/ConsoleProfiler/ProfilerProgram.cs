#if NETFRAMEWORK && !NETFRAMEWORK45
using System;
using System.Reflection;
using BeatyBit.Armature;
using JetBrains.Application.Threading;
using JetBrains.Common.Util;
using JetBrains.Diagnostics;
using JetBrains.dotTrace.CommandLine.Common;
using JetBrains.dotTrace.ConsoleProfiler.Controller;
using JetBrains.dotTrace.ConsoleProfiler.Profiler;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions;
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;
using JetBrains.ProfilingInstance;
using JetBrains.Profiler;
using JetBrains.Profiler.Windows.Impl;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.Logging;
using JetBrains.Util.Processes;

namespace JetBrains.dotTrace.ConsoleProfiler
{
  public static class ProfilerProgram
  {
    private static class ProfilerProgramEntryPoint
    {
      [STAThread]
      public static int Main(string[] args)
      {
        if (RiderBackendProfilerAssemblyResolver.ShouldSetupAssemblyResolver())
          AppDomain.CurrentDomain.AssemblyResolve += RiderBackendProfilerAssemblyResolver.Resolve;

        return MainImpl(args);
      }

      private static class RiderBackendProfilerAssemblyResolver
      {
        // Semicolon-separated probing paths (e.g. "path1;path2;path3"). The resolver will try to find assembly with a dll
        // extension in each path in the given order.
        private const string AdditionalProbingPathsEnvironmentVariableName = "RIDER_BACKEND_PROFILER_ADDITIONAL_PROBING_PATHS";

        private static readonly System.Collections.Generic.List<string> ourAdditionalProbingPaths;

        static RiderBackendProfilerAssemblyResolver()
        {
          ourAdditionalProbingPaths = new System.Collections.Generic.List<string>();

          string paths = Environment.GetEnvironmentVariable(AdditionalProbingPathsEnvironmentVariableName);
          if (paths != null)
          {
            foreach (string path in paths.Split(';'))
            {
              if (!string.IsNullOrEmpty(path))
                ourAdditionalProbingPaths.Add(path);
            }
          }
        }

        public static bool ShouldSetupAssemblyResolver()
        {
          return ourAdditionalProbingPaths.Count > 0;
        }

        public static Assembly Resolve(object sender, ResolveEventArgs eventArgs)
        {
          var assemblyName = new AssemblyName(eventArgs.Name).Name;
          foreach (string path in ourAdditionalProbingPaths)
          {
            string assemblyPath = System.IO.Path.Combine(path, assemblyName + ".dll");
            if (System.IO.File.Exists(assemblyPath))
              return Assembly.LoadFrom(assemblyPath);
          }

          return null;
        }
      }
    }

    public static int MainImpl(string[] args)
    {
      if (CommandLineToolsRunnerHelpers.RerunCltUnderWindowsArm64(FileSystemPathEx.GetPath(Assembly.GetExecutingAssembly()), args, out var exitCode))
        return exitCode;
      
      using (var lifetime = new TransientLifetime(nameof(MainImpl)))
        return CltHelpers.RunApplication<DotTraceProfileOptions, ProfileOptions.DeprecatedOptions.DeprecatedDotTraceProfileOptions, IProfileOptions>(
          args, badge: "dotTrace command-line profiler",
          builderConfigurator: builder =>
          {
            var options = builder.Build<IProfileOptions>();

            //resolving logger

            if (!options.LogFile.IsNullOrEmpty())
            {
              var logListener = new FileLogEventListener(options.LogFile);
              LogManager.Instance.AddOmnipresentLogger(lifetime, logListener);

              Logger.LogMessage(LoggingLevel.TRACE, CLI.GreetingOf("dotTrace command-line profiler"));
              Logger.LogMessage(LoggingLevel.TRACE, "Environment: {0}, {1}, {2}", PlatformUtil.RuntimePlatform, PlatformUtil.RuntimeClrImplementation, ProcessorUtil.ProcessArchitecture);
            }
            
            builder.Treat<ILogger>().AsInstance(Logger.GetLogger<ConsoleProfilerRunner>());

            builder.Treat<IThreading>().AsCreated<ShellLocks>().AsSingleton();

            builder.Treat<IResultsHandlersModifier>().AsCreated<ConsoleProfilerResultsHandlersModifier>().AsSingleton();
            builder.Treat<MessageServiceFactory>().AsCreated<MessageServiceFactory>().AsSingleton();
            builder.Treat<IHostManager>().AsCreated<WindowsHostManager>().AsSingleton();
            builder.Treat<ConfigurationBuilder>().AsIs().AsSingleton();
            builder.Treat<ConsoleProfilerRunner>().AsIs().AsSingleton();
            
            builder.Treat<RunApplication>().AsIs().AsSingleton();
            builder.Build<RunApplication>();
          }
        );
    }
  }
}
#endif
