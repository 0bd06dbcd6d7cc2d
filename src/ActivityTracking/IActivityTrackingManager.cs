using JetBrains.DataFlow;

namespace JetBrains.DotTrace.Features.ActivityTracking
{
  /// <summary>The user's consent to product-usage tracking. The versions of the viewer name each state differently;
  /// the names of one state are one value.</summary>
  public enum ActivityTrackingState
  {
    /// <summary>No choice stored yet: the user is asked.</summary>
    Unknown,
    NotConfigured = Unknown,
    Allowed,
    Enabled = Allowed,
    Denied,
    Disabled = Denied,
  }

  /// <summary>Keeps the tracking consent and reports what the user does while it is allowed.</summary>
  public interface IActivityTrackingManager
  {
    IProperty<ActivityTrackingState> TrackingState { get; }
    void TrackShowHelp(string keyword);
    void TrackShowTutorial(string url);
    void RunAction(string action, string description);
  }
}
