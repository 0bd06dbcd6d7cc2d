// Stand-in for the platform's product-usage tracking (JetBrains.Application.ActivityTrackingNew): nothing is sent
// anywhere; the action manager takes it as the platform's does.
using JetBrains.Application;

namespace JetBrains.Application.ActivityTrackingNew
{
  public interface IActivityTracking { }

  [ShellComponent]
  public class LocalActivityTracking : IActivityTracking { }
}
