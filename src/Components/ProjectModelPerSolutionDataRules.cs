/*
 * A shell component that, for as long as its lifetime lasts, registers a data rule answering
 * DataConstants.ComponentContainerForFactoring with a new ComponentContainerForFactoring wrapped
 * around the injected container.
 */
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent]
  public class ProjectModelPerSolutionDataRules
  {
    public ProjectModelPerSolutionDataRules(Lifetime lifetime, DataContexts contexts, IComponentContainer containerSolution)
    {
      contexts.RegisterDataRule(lifetime, "SolutionComponentContainerForFactoring", DataConstants.ComponentContainerForFactoring, dc => new ComponentContainerForFactoring(containerSolution));
    }
  }
}
