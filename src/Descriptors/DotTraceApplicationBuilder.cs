/*
 * Factory for the standalone application's descriptor and host. The descriptor is a
 * DotTraceApplicationDescriptor, and the host is built with the DotTraceApplication assembly
 * configuration plus the supplied lifetime, command line, main window and splash controller.
 */
using JetBrains.Application;
using JetBrains.Application.Env;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Starter;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Descriptors
{
  internal class DotTraceApplicationBuilder : IStandaloneApplicationBuilder
  {
    public IApplicationDescriptor BuildApplicationDescriptor()
    {
      return new DotTraceApplicationDescriptor();
    }

    public IJetHost BuildApplicationHost(Lifetime lifetime, IApplicationDescriptor applicationDescriptor, HostCommandLine commandLine, IMainWindow mainWindow,
                                         ISplashController splashController)
    {
      return new DotTraceApplicationProcessHost(lifetime, applicationDescriptor, "DotTraceApplication", commandLine, mainWindow, splashController);
    }
  }
}
