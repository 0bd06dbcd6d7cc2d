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
  }

  [ShellComponent]
  public class FiltersManager : IFiltersManager
  {
    private readonly Property<bool> myFilterZeroPercent = new Property<bool>("FilterZeroPercent");
    private readonly Property<bool> myShowRelativeBacktraces = new Property<bool>("ShowRelativeBacktraces");

    public IProperty<bool> FilterZeroPercent { get { return myFilterZeroPercent; } }
    public IProperty<bool> ShowRelativeBacktraces { get { return myShowRelativeBacktraces; } }
  }
}
