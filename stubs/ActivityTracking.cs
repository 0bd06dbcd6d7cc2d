// Stand-in for the platform's product-usage tracking (JetBrains.Application.ActivityTrackingNew): nothing is sent
// anywhere; the actions reported are kept in memory and logged. The action manager takes it as the platform's does.
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.Util.Logging;

namespace JetBrains.Application.ActivityTrackingNew
{
  public interface IActivityTracking
  {
    /// <summary>Records that the user ran an action, with a value of its own.</summary>
    void TrackAction(string action, string value);
  }

  [ShellComponent]
  public class LocalActivityTracking : IActivityTracking
  {
    private readonly List<KeyValuePair<string, string>> myActions = new List<KeyValuePair<string, string>>();

    /// <summary>The actions recorded, oldest first.</summary>
    public IList<KeyValuePair<string, string>> Actions { get { return myActions; } }

    public void TrackAction(string action, string value)
    {
      myActions.Add(new KeyValuePair<string, string>(action, value));
      Logger.LogMessage("Usage: " + action + " " + value);
    }
  }
}
