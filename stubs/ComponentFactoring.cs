// Stand-in for the platform's component container handed to code through a data context
// (JetBrains.Application.DataContext.ApplicationDataConstants, JetBrains.Application.Components.ComponentContainerForFactoring).
namespace JetBrains.Application.Components
{
  /// <summary>A component container that code given a data context takes its components from.</summary>
  public sealed class ComponentContainerForFactoring
  {
    private readonly IComponentContainer myContainer;

    public ComponentContainerForFactoring(IComponentContainer container) { myContainer = container; }

    public T GetComponent<T>() where T : class { return myContainer.GetComponent<T>(); }
    public IComponentContainer Container { get { return myContainer; } }
  }
}

namespace JetBrains.Application.DataContext
{
  using JetBrains.Application.Components;

  public static class ApplicationDataConstants
  {
    public static readonly DataConstant<ComponentContainerForFactoring> ComponentContainerForFactoring = new DataConstant<ComponentContainerForFactoring>("ComponentContainerForFactoring");
  }
}
