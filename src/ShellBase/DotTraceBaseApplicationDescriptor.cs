using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using JetBrains.Application;
using JetBrains.dotTrace.resources;

namespace JetBrains.dotTrace.ShellBase
{
  /// <summary>What every product of the viewer family shares: its name, icon and the resource that lists its assemblies.</summary>
  public abstract class DotTraceBaseApplicationDescriptor : IApplicationDescriptor
  {
    public virtual string ProductName { get { return "Performance Viewer"; } }

    public virtual Icon ProductIcon { get { return new Icon(new MemoryStream(DotTraceClipart.ProductIcon)); } }

    public virtual object IssueTracker { get { return null; } }

    public abstract Assembly AllAssembliesResourceAssembly { get; }

    public abstract string AllAssembliesResourceName { get; }

    public abstract string SampleErrorReport { get; }

    public virtual Uri UpdatesFilterUri { get { return null; } }
  }
}
