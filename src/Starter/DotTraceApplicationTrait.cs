/*
 * Supplies the standalone viewer's command-line help text, its single-instance behavior and the
 * IDs of its main menu and toolbar.
 */
using JetBrains.Application;
using JetBrains.Application.Environment;
using JetBrains.dotTrace.Starter.Actions;
using JetBrains.UI.RichText;


namespace JetBrains.dotTrace.Starter
{
  [EnvironmentComponent]
  public class DotTraceApplicationTrait : IStandaloneApplicationTrait
  {
    public DotTraceApplicationTrait()
    {
    }

    /// <summary>
    /// The help text shows that the executable takes one snapshot file as its argument.
    /// </summary>
    public RichText CommandLineHelpText { get { return "Usage:\ndotTrace.exe <snapshot.dtp>\n\n"; } }
    public SingleInstanceStandaloneProductBehaviorFlags SingleInstanceBehavior { get { return SingleInstanceStandaloneProductBehaviorFlags.DefaultDoNothing; } }

    /// <summary>
    /// The ID is the class name "DotTraceMainMenuGroup", so renaming that class changes the ID the
    /// shell looks up.
    /// </summary>
    public string MainMenuActionID { get { return typeof(DotTraceMainMenuGroup).Name; } }
    public string MainToolbarActionID { get { return typeof(DotTraceMainToolbarGroup).Name; } }
  }
}
