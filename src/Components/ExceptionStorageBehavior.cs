/*
 * Tells the exception reporting layer, as a shell component, not to store exceptions:
 * StoreExceptions always returns false.
 */
using JetBrains.Application;
using JetBrains.Application.ExceptionReport;

namespace JetBrains.dotTrace.Components
{
  [ShellComponent]
  public class ExceptionStorageBehavior : IExceptionStorageBehavior
  {
    public bool StoreExceptions
    {
      get { return false; }
    }
  }
}
