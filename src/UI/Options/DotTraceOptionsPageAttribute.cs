using System;
using JetBrains.UI.Options;

namespace JetBrains.dotTrace.UI.Options
{
  /// <summary>Marks an options page of the viewer, which the viewer's page list finds.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class DotTraceOptionsPageAttribute : OptionsPageAttribute
  {
    public DotTraceOptionsPageAttribute(string id, string name, Type icon) : base(id, name, icon) { }
  }
}
