/*
 * Forces exception reporting on for dotTrace, and is loaded only when the dotTrace environment
 * zone is active.
 */
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.ExceptionReport;
using JetBrains.dotTrace.BuildScript;


namespace JetBrains.dotTrace.Starter
{
  [ShellComponent, ZoneMarker]
  public class IsModeExceptionsOnOverrideForDotTrace : IExceptionReportingApplicationTrait, IRequire<IDotTraceEnvironmentZone>
  {
    /// <summary>
    /// Returning null supplies no strategy of its own, so the default report strategy stays in
    /// effect.
    /// </summary>
    IExceptionReportStrategy IExceptionReportingApplicationTrait.OverrideDefaultExceptionReportStrategy => null;
    /// <summary>
    /// A non-null true overrides the default mode and turns exception reporting on.
    /// </summary>
    bool? IExceptionReportingApplicationTrait.OverrideModeReportExceptions => true;
  }
}
