/*
 * Builds a WinForms dialog that explains the feedback program and asks yes or no through two radio
 * buttons. The constructor places the rich-text explanation into the designer's panel. OK stays
 * disabled until a radio button is chosen. Clicking OK stores the answer in Participate for the
 * caller to read once the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.UI.Components;
using JetBrains.UI.Controls;
using JetBrains.UI.RichText;

namespace JetBrains.dotTrace.Viewer.ActivityTracking.UI
{
  public partial class ProductUsageFeedbackForm : Form
  {
    /// <summary>
    /// Null until OK is clicked; Cancel or closing the window leaves it null.
    /// </summary>
    public bool? Participate { get; private set; }

    public ProductUsageFeedbackForm([NotNull] IUIApplication uiApplication, Icon productIcon)
    {
      InitializeComponent();
      Icon = productIcon;

      var explanationText = GetExplanationText();
      // The label goes into myPanel, which the designer anchors on all sides above the radio
      // buttons.
      var richTextLabel = new RichTextLabel(explanationText, uiApplication) { Margin = new Padding(5, 5, 5, 5) };
      myPanel.Controls.Add(richTextLabel);
    }

    /// <summary>
    /// The single-space entries act as blank separators between the sections of the text.
    /// </summary>
    private static RichTextBlock GetExplanationText()
    {
      var richText = new RichTextBlock();
      richText.Add(new RichText("Help Improve dotTrace", new TextStyle(FontStyle.Bold)));
      richText.Add("Submit anonymous usage statistics to help us make better releases and refine the most important areas of our product.");
      richText.Add(" ");
      richText.Add("If you agree to participate in the program, dotTrace will anonymously send:");
      richText.Add("  * Information about which product features you use");
      richText.Add("  * General statistics (number of files, file types) of the solutions you're working on ");
      richText.Add("  * General information about your hardware configuration (e.g. amount of RAM, CPU speed and number of cores)");
      richText.Add("  * General information about your software configuration (e.g. OS version)");
      richText.Add(" ");
      richText.Add("dotTrace WILL NOT send:");
      richText.Add("  * Any personally identifiable information (user name, license, YouTrack/ JIRA login, e-mail etc.)");
      richText.Add("  * Any information identifying your snapshot structure (e.g. source code, type names, module names)");
      richText.Add(" ");
      richText.Add(@"Participating in this program will help us better define the most/least used features and configurations in which dotTrace is used. ");
      richText.Add(@"Collecting this information will not affect performance of dotTrace");
      return richText;
    }

    private void myParticipateRadio_CheckedChanged(object sender, EventArgs e)
    {
      UpdateForm();
    }

    private void ProductUsageFeedbackForm_Load(object sender, EventArgs e)
    {
      UpdateForm();
    }

    private void UpdateForm()
    {
      // Runs on load and on CheckedChanged of either radio button. Neither radio button starts
      // checked, so OK is disabled at first and becomes enabled after the first choice.
      myButtonOK.Enabled = myParticipateRadio.Checked || myDoNotParticipateRadio.Checked;
    }

    private void myButtonOK_Click(object sender, EventArgs e)
    {
      // Cancel never runs this handler, so only OK sets Participate.
      if (myParticipateRadio.Checked)
        Participate = true;
      else if (myDoNotParticipateRadio.Checked)
        Participate = false;
      else
        Participate = null;
    }
  }
}
