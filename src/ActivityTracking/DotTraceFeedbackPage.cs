/*
 * Options page under Environment that lets the user opt in to or out of anonymous usage
 * statistics. The checkbox starts checked only when the tracking manager's state is Enabled. Each
 * click records the box's value in a nullable field. OnOk writes Enabled or Disabled back to the
 * manager only if the base OK succeeds and the box has been clicked. Leaving the box untouched
 * keeps the existing state, including NotSet.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.UI.Options;
using JetBrains.dotTrace.UI.Resources;
using JetBrains.UI.Application;
using JetBrains.UI.Options.Helpers;

namespace JetBrains.dotTrace.ActivityTracking
{
  [DotTraceOptionsPage(PageId, "dotTrace Feedback", typeof(DotTraceOptionsThemedIcons.ProductUsagePage),
    ParentId = "Environment")]
  internal class DotTraceFeedbackPage : AOptionsPage
  {
    private const string PageId = "dotTraceFeedback";
    private readonly IActivityTrackingManager myActivityTrackingManager;
    /// <summary>
    /// Stays null until the checkbox is clicked, which separates no change from an explicit choice.
    /// </summary>
    private bool? myCheckboxState;

    public DotTraceFeedbackPage(Lifetime lifetime, IUIApplication uiApplication,
      IActivityTrackingManager activityTrackingManager)
      : base(lifetime, uiApplication, PageId)
    {
      myActivityTrackingManager = activityTrackingManager;
      // Any state other than Enabled, including NotSet and Disabled, shows the box unchecked.
      Control = InitControls(activityTrackingManager.TrackingState.Value ==
                             ActivityTrackingState.Enabled);
    }

    public override bool OnOk()
    {
      var result = base.OnOk();
      // A failed base OK, or an unclicked box, leaves the tracking state as it was.
      if (result && myCheckboxState != null)
      {
        myActivityTrackingManager.TrackingState.SetValue(myCheckboxState.Value
          ? ActivityTrackingState.Enabled
          : ActivityTrackingState.Disabled);
      }
      return result;
    }

    private static string GetExplanationText()
    {
      return "Submit anonymous usage statistics to help us make better releases " +
             "and refine the most important areas of our product.";
    }

    /// <summary>
    /// Stacks a bold heading and an explanation paragraph above the checkbox; the returned panel
    /// becomes the page's Control.
    /// </summary>
    private UIElement InitControls(bool checkboxState)
    {
      var explanationText = new TextBlock
        {
          Inlines =
            {
              new Run {Text = "Help Improve dotTrace\n\n", FontWeight = FontWeights.SemiBold},
              new Run {Text = GetExplanationText()}
            },
          TextAlignment = TextAlignment.Justify
        };

      var checkBox = new CheckBox
        {
          Content = "Participate anonymously in the dotTrace Feedback program",
          VerticalAlignment = VerticalAlignment.Center,
          IsChecked = checkboxState
        };

      checkBox.Click += CheckBoxOnClick;

      var stackPanel = new StackPanel
        {
          Children =
            {
              explanationText,
              checkBox,
            }
        };

      return stackPanel;
    }

    private void CheckBoxOnClick(object sender, RoutedEventArgs routedEventArgs)
    {
      var checkbox = (CheckBox) sender;
      // IsChecked is a bool?, so a null value here would again make OnOk skip the write.
      myCheckboxState = checkbox.IsChecked;
    }
  }
}
