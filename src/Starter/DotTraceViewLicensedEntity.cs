/*
 * Registers the viewer's licensed entity, with its signatures and its commercial evaluation mode.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.Application.License2;
using JetBrains.Application.Environment;
using JetBrains.DotTrace.DataStructures;


namespace JetBrains.dotTrace.Starter
{
  [EnvironmentComponent]
  internal class DotTraceViewLicensedEntity : DotTraceLicensedEntity
  {
    public DotTraceViewLicensedEntity(ApplicationPackages apppkgs)
      : base(apppkgs)
    {
    }

    /// <summary>
    /// The signature list has exactly one entry and is built once, when the component is created.
    /// </summary>
    public override IEnumerable<string> Signatures { get; } = new[] { "<LICENSE_SIGNATURE>" };

    /// <summary>
    /// Reports commercial usage, not an evaluation or free mode.
    /// </summary>
    public override EvaluationUsageMode Mode => EvaluationUsageMode.COMMERCIAL;
  }
}
