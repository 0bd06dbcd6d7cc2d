/*
 * A standalone-only shell component that gives every top-level tool window a DummyToolWindowFrame:
 * a plain WinForms form built with the shell locks it captures at construction. IsFrameRequired
 * answers false for every descriptor, so it never demands a frame.
 */
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Impl;
using JetBrains.Application.UI.ToolWindowManagement;

namespace JetBrains.dotTrace.Components
{
    [ShellComponent(ProgramConfigurations.STANDALONE)]
    public class DummyTopLevelToolWindowFrameFactory : TopLevelToolWindowFrameFactory
    {
        private readonly IShellLocks myShellLocks;

        public DummyTopLevelToolWindowFrameFactory(Lifetime lifetime, IShellLocks shellLocks)
            : base(lifetime)
        {
            myShellLocks = shellLocks;
        }

        public override TopLevelToolWindowFrameBase CreateTopLevelFrame(Lifetime lifetime, ToolWindowDescriptor toolWindowDescriptor)
        {
            return new DummyToolWindowFrame(lifetime, myShellLocks, toolWindowDescriptor);
        }

        public override bool IsFrameRequired(ToolWindowDescriptor toolWindowDescriptor)
        {
            return false;
        }
    }
}
