using JetBrains.Application.Components;

namespace JetBrains.DotTrace.Features.ActivityTracking
{
  /// <summary>Reports what the user does to the product-usage tracking.</summary>
  public static class ActivityTrackingManagerHelper
  {
    /// <summary>Reports that the user ran the action, with the value it left, to the tracking manager (which keeps it only
    /// while the user allows tracking).</summary>
    public static void TrackRunAction(ComponentContainerForFactoring container, string action, string value)
    {
      container.GetComponent<IActivityTrackingManager>().RunAction(action, value);
    }
  }
}
