/*
 * Builds the component environment the application runs in. After rejecting null arguments, the
 * constructor creates a component container for the assembly configuration, registers the main
 * window, command line and splash controller, and composes it. It then creates a JetEnvironment
 * from the standard configurations for the same assembly configuration. The environment is marked
 * as having a default product, and the application descriptor is added as a product for the
 * lifetime. Environment exposes the result.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Env;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Starter;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Descriptors
{
  internal class DotTraceApplicationProcessHost : IJetHost
  {
    [NotNull] private readonly JetEnvironment myEnvironment;

    public DotTraceApplicationProcessHost([NotNull] Lifetime lifetime,
                                          [NotNull] IApplicationDescriptor applicationDescriptor,
                                          [NotNull] string assemblyConfiguration,
                                          [NotNull] HostCommandLine commandLine,
                                          [NotNull] IMainWindow mainWindow,
                                          [NotNull] ISplashController splashController
      )
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (applicationDescriptor == null) throw new ArgumentNullException("applicationDescriptor");
      if (assemblyConfiguration == null) throw new ArgumentNullException("assemblyConfiguration");
      if (commandLine == null) throw new ArgumentNullException("commandLine");
      if (mainWindow == null) throw new ArgumentNullException("mainWindow");
      if (splashController == null) throw new ArgumentNullException("splashController");

      // The three instances are registered before Compose so that composition can supply them to
      // the components that depend on them.
      ComponentContainer container = new ComponentContainer(lifetime, assemblyConfiguration);
      container.Register(mainWindow);
      container.Register(commandLine);
      container.Register(splashController);
      container.Compose();
      JetEnvironmentConfiguration envConfig = JetEnvironmentConfiguration.CreateWithStandardConfigs(assemblyConfiguration);

      myEnvironment = new JetEnvironment(lifetime, envConfig, container);
      myEnvironment.HasDefaultProduct = true;
      myEnvironment.Products.Add(lifetime, applicationDescriptor);
    }

    public JetEnvironment Environment
    {
      get { return myEnvironment; }
    }
  }
}
