using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.ActionsRevised;
using JetBrains.UI.Application;

namespace JetBrains.dotTrace.Viewer.Actions 
{
  //  Actions _____________________________________________________

  public abstract class HelpAction : IExecutableAction 
  {
    readonly string myKey;

    internal HelpAction(string key) 
    {
      myKey=key;
    }

    public bool Update(IDataContext c, ActionPresentation p, DelegateUpdate n)
    {
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      context.GetComponent<HelpSystem>().ShowHelp(myKey, HelpSystem.HelpKind.Verbal);
    }
  }

    [Application.UI.ActionsRevised.Menu.Action("Online Help", Id = 8657)]
    public class DotTraceHelpContentsAction : HelpAction
    {
        const string cShortcutsAddress = "Introduction";

        /// <summary>
        /// The constant is called cShortcutsAddress here too, but it holds the Introduction topic
        /// that HelpAction receives.
        /// </summary>
        public DotTraceHelpContentsAction() : base(cShortcutsAddress)
        {}
    }

    [Application.UI.ActionsRevised.Menu.Action("Keyboard Shortcuts", Id = 7043)]
    public class DotTraceKeymapAction : HelpAction
    {
        const string cShortcutsAddress = "Reference__Keyboard_Shortcuts";

        public DotTraceKeymapAction() : base(cShortcutsAddress)
        {
        }
    }
}
