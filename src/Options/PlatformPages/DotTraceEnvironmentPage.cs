using System;
using JetBrains.Application;
using JetBrains.dotTrace.UI.Options;
using JetBrains.UI.Options.OptionPages;

namespace JetBrains.dotTrace.Options.PlatformPages {

    /// <summary>
    /// Options page with environment configuration
    /// </summary>
    [DotTraceOptionsPage("Environment", "Environment", null, Sequence = 0, HelpKeyword = "Reference__Dialog_Boxes__Options__Environment.html")]
    public class DotTraceEnvironmentPage : EnvironmentPage
    {
    }
    
}
