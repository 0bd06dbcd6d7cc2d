/*
 * Gives the base results-handler modifier one replacement user message: when Sampling cannot start
 * on an earlier .NET Core, the message points the user to the '--support-earlier-net-core' option.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Interop.WinApi;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotTrace.ConsoleProfiler.Profiler
{
  [UsedImplicitly]
  public class ConsoleProfilerResultsHandlersModifier : ResultsHandlersModifierBase
  {
    /// <summary>
    /// A static table shared by every instance, keyed by HResult, with a single entry.
    /// </summary>
    private static readonly Dictionary<HResults, string> ourOverridenMessages = new Dictionary<HResults, string>
    {
      {HResults.E_SAMPLING_NET_CORE_31_NEEDED, "Unable to start profiling: 'Sampling' profiling type is supported only for .NET Core 3.1 or later. To profile your application, use the '--support-earlier-net-core' parameter."}
    };

    public ConsoleProfilerResultsHandlersModifier() : base(ourOverridenMessages)
    {
    }
  }
}
