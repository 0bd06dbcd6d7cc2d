using System;
using JetBrains.Application;
using JetBrains.Application.Environment;
using JetBrains.DataFlow;
using JetBrains.Util;

namespace JetBrains.DotTrace.DataStructures
{
  /// <summary>What every product of the viewer family says of itself: its technical name, version and addresses.
  /// A product names itself and gives its icon and About images.</summary>
  public abstract class DotTraceBaseProductInfo : HostProductInfo
  {
    private const string ProductAddress = "http://www.profiler-vendor.example/profiler";

    protected DotTraceBaseProductInfo(Lifetime lifetime, HostInfo hostInfo, ApplicationPackages apppkgs, ILogger logger)
    {
    }

    public override string ProductTechnicalName { get { return "dotTrace"; } }

    public override Version Version { get { return GetType().Assembly.GetName().Version; } }

    public override Uri ProductUrl { get { return new Uri(ProductAddress); } }

    public override string HelpUrl { get { return ProductAddress + "/webhelp"; } }
  }
}
