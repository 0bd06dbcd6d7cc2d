using JetBrains.Application;
using JetBrains.DataFlow;

namespace JetBrains.dotTrace.SnapShotApi
{
  /// <summary>The filters the views apply to the calls they show.</summary>
  public interface IFiltersManager
  {
    /// <summary>Whether the call trees hide the calls that consume 0% of the time.</summary>
    IProperty<bool> FilterZeroPercent { get; }
    IProperty<bool> ShowRelativeBacktraces { get; }
    /// <summary>The function whose calls the call trees hide; none where its value is 0.</summary>
    IProperty<Performance.FunctionId> FilteredFunction { get; }
  }

  [ShellComponent]
  public class FiltersManager : IFiltersManager
  {
    private readonly Property<bool> myFilterZeroPercent = new Property<bool>("FilterZeroPercent");
    private readonly Property<bool> myShowRelativeBacktraces = new Property<bool>("ShowRelativeBacktraces");

    public IProperty<bool> FilterZeroPercent { get { return myFilterZeroPercent; } }
    public IProperty<bool> ShowRelativeBacktraces { get { return myShowRelativeBacktraces; } }
    private readonly Property<Performance.FunctionId> myFilteredFunction = new Property<Performance.FunctionId>("FilteredFunction");
    public IProperty<Performance.FunctionId> FilteredFunction { get { return myFilteredFunction; } }
  }
}
