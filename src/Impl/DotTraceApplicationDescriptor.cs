/*
 * Describes the standalone profiler application to the shell framework and starts its shell. The
 * descriptor supplies the assembly and resource name of the all-assemblies XML, a sample error
 * report text and an updates filter address. StartShell wraps the arguments and main window in a
 * private starter. That starter builds a DotTraceShell from the base assembly configurations plus
 * the one parsed under "DotTraceApplication", and it runs the shell's Startup before returning it.
 */
using System;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.dotTrace.ShellBase;
using JetBrains.UI.Application;
using System.Reflection;

namespace JetBrains.dotTrace.Impl
{
  internal class DotTraceApplicationDescriptor : DotTraceBaseApplicationDescriptor
  {
    public override Assembly AllAssembliesResourceAssembly
    {
      // Resolves to the assembly this class is compiled into, which is where the resource named by
      // AllAssembliesResourceName is expected.
      get { return typeof (DotTraceApplicationDescriptor).Assembly; }
    }

    public override string AllAssembliesResourceName
    {
      get { return "JetBrains.dotTrace.resources.AllAssemblies.xml"; }
    }

    public override string SampleErrorReport
    {
      get { return @"I was trying to open a new tab from all calls to Enumerable.ToArray()"; }
    }

    public override Uri UpdatesFilterUri
    {
      get { return new Uri( "http://www.profiler-updates.example/profiler/updates/updates.performance.xslt" ); }
    }

    public void StartShell([NotNull] string[] args, [NotNull] IWin32Window mainWindow)
    {
      new DotTraceShellStarter(this, args, mainWindow).StartShell();
    }

    private sealed class DotTraceShellStarter : UIApplicationShellStarter
    {
      private readonly IWin32Window myMainWindow;
      private readonly ICommandLine myCommandLine;

      public DotTraceShellStarter([NotNull] IApplicationDescriptor applicationDescriptor, [NotNull] string[] args, [NotNull] IWin32Window mainWindow)
        : base(applicationDescriptor)
      {
        myMainWindow = mainWindow;
        if (mainWindow == null)
          throw new ArgumentNullException("mainWindow");

        if (args == null)
          throw new ArgumentNullException("args");

        // The arguments are wrapped once here, so the CommandLine property returns this same
        // instance on every call.
        myCommandLine = new CommandLine(args);
      }

      public override ICommandLine CommandLine
      {
        get { return myCommandLine; }
      }

      public override Shell StartShell()
      {
        DotTraceShell result = new DotTraceShell(this, GetAssemblyConfigurations(), myMainWindow);
        result.Startup();
        return result;
      }

      protected override System.Collections.Generic.List<AssemblyConfiguration> GetAssemblyConfigurations()
      {
        var result = base.GetAssemblyConfigurations();

        // The application's own configuration is appended rather than substituted, so it follows
        // every configuration the base starter returns.
        result.Add(ApplicationDescriptor.AllAssembliesXml.ParseAssemblyConfiguration("DotTraceApplication"));

        return result;
      }
    }
  }
}
