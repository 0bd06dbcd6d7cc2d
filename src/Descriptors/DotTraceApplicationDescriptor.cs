/*
 * Describes the application to the shell. Its assembly list comes from an embedded
 * AllAssemblies.xml resource in this same assembly, and it supplies a sample error report text.
 */
using System.Reflection;
using JetBrains.Application;

namespace JetBrains.dotTrace.Descriptors
{
  internal class DotTraceApplicationDescriptor : ShellBase.DotTraceBaseApplicationDescriptor
  {
    public override Assembly AllAssembliesResourceAssembly
    {
      get { return GetType().Assembly; }
    }

    public override string AllAssembliesResourceName
    {
      get { return @"JetBrains.dotTrace.resources.AllAssemblies.xml"; }
    }

    public override string SampleErrorReport
    {
      get { return "I was trying to open a new tab from all calls to Enumerable.ToArray()"; }
    }
  }
}
