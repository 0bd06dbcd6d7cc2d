/*
 * Builds a WPF options page with one checkbox for opting in or out of anonymous usage feedback.
 * The checkbox starts checked only when the tracking manager's state is Enabled. Clicks are only
 * remembered in a field. The choice is written to the manager's TrackingState when the page's OK
 * succeeds. It is listed under Environment in the options dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Options.OptionPages;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Features.ActivityTracking;
using JetBrains.dotTrace.UI.Options;
using JetBrains.Util;

namespace JetBrains.dotTrace.Viewer.ActivityTracking
{
  [DotTraceOptionsPage(PageId, "dotTrace Feedback", null, ParentId = "Environment")]
  internal class DotTraceFeedbackPage : AOptionsPage
  {
    private readonly IActivityTrackingManager myActivityTrackingManager;
    private const string PageId = "dotTraceFeedback";
    /// <summary>
    /// Stays null until the user clicks the checkbox. If it was never clicked, OK leaves the state
    /// alone, so NotConfigured is not turned into Disabled.
    /// </summary>
    private bool? myCheckboxState;

    public DotTraceFeedbackPage(Lifetime lifetime, IUIApplication uiApplication,
      IActivityTrackingManager activityTrackingManager)
      : base(lifetime, uiApplication, PageId)
    {
      myActivityTrackingManager = activityTrackingManager;
      // Any state other than Enabled, NotConfigured included, shows the box unchecked.
      Control = InitControls(activityTrackingManager.TrackingState.Value == ActivityTrackingState.Enabled);
    }

    public override bool OnOk()
    {
      bool result = base.OnOk();
      // The state is applied only after the base page accepts OK, so a rejected OK keeps the old
      // state.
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
      return
        "Submit anonymous usage statistics to help us make better releases " +
          "and refine the most important areas of our product.";
    }

    private UIElement InitControls(bool checkboxState)
    {
      var explanation = new TextBlock
      {
        Inlines =
        {
          new Run
          {
            Text = "Help Improve dotTrace\n\n",
            FontWeight = FontWeights.SemiBold
          },
          new Run
          {
            Text = GetExplanationText()
          }
        },
        TextAlignment = TextAlignment.Justify
      };

      var checkBox = new CheckBox
      {
        Content = "Participate anonymously in the dotTrace Feedback program",
        VerticalAlignment = VerticalAlignment.Center,
        IsChecked = checkboxState
      };
      // Click fires for user clicks and not for the IsChecked value set above, so the field stays
      // null until the user clicks.
      checkBox.Click += CheckBoxOnClick;

      return new StackPanel
      {
        Children = {explanation, checkBox}
      };
    }

    private void CheckBoxOnClick(object sender, RoutedEventArgs routedEventArgs)
    {
      var checkBox = (CheckBox) sender;
      myCheckboxState = checkBox.IsChecked;
    }
  }
}
