using JetBrains.Application.ActivityTrackingNew;
using JetBrains.Application.Components;

namespace JetBrains.DotTrace.Features.ActivityTracking
{
  /// <summary>Reports what the user does to the product-usage tracking.</summary>
  public static class ActivityTrackingManagerHelper
  {
    /// <summary>Reports that the user ran the action, with the value it left.</summary>
    public static void TrackRunAction(ComponentContainerForFactoring container, string action, string value)
    {
      container.GetComponent<IActivityTracking>().TrackAction(action, value);
    }
  }
}
