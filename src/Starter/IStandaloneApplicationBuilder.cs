/*
 * Defines how the standalone application is created: first its descriptor, then a host that takes
 * that descriptor, a lifetime, the command line, the main window and the splash controller.
 */
using JetBrains.Application;
using JetBrains.Application.Env;
using JetBrains.DataFlow;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Starter
{
  public interface IStandaloneApplicationBuilder
  {
    IApplicationDescriptor BuildApplicationDescriptor();

    IJetHost BuildApplicationHost(
      Lifetime lifetime,
      IApplicationDescriptor applicationDescriptor,
      HostCommandLine hostCommandLine,
      IMainWindow mainWindow,
      ISplashController splashController);
  }
}
