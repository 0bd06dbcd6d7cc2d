/*
 * Registers, for the given lifetime, a data rule that answers
 * ApplicationDataConstants.ComponentContainerForFactoring with a new
 * ComponentContainerForFactoring that wraps the injected container.
 */
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;

namespace JetBrains.dotTrace.Viewer.Components
{
  [ShellComponent]
  public class ProjectModelPerSolutionDataRules
  {
    public ProjectModelPerSolutionDataRules(Lifetime lifetime, DataContexts contexts, IComponentContainer containerSolution)
    {
      contexts.RegisterDataRule<ComponentContainerForFactoring>(lifetime, "SolutionComponentContainerForFactoring",
        ApplicationDataConstants.ComponentContainerForFactoring,
        dc => new ComponentContainerForFactoring(containerSolution));
    }
  }
}
