/*
 * Shows a modal dialog that asks whether the user will send anonymous usage statistics, and
 * reports the answer through Participate. The constructor creates the designer controls first and
 * then places a rich-text explanation inside myPanel. OK stays disabled until one of the two radio
 * buttons is checked, because Load and the CheckedChanged event of both radios call UpdateForm.
 * Clicking OK stores the choice, and the button's DialogResult closes the form; Cancel or closing
 * the window leaves Participate null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.UI.Application;
using JetBrains.UI.Controls;
using JetBrains.UI.RichText;

namespace JetBrains.dotTrace.ActivityTracking.UI
{
  public class ProductUsageFeedbackForm : Form
  {
    private IContainer components;
    private Label label1;
    private Panel myPanel;
    private Button myButtonOK;
    private RadioButton myParticipateRadio;
    private RadioButton myDoNotParticipateRadio;
    private Button myButtonCancel;
    private Label label2;

    /// <summary>
    /// Stays null until OK is clicked, so callers should read it after the dialog returns and treat
    /// null as no answer.
    /// </summary>
    public bool? Participate { get; private set; }

    public ProductUsageFeedbackForm([NotNull] IUIApplication uiApplication, IApplicationDescriptor descriptor)
    {
      // Must come first, because myPanel only exists after InitializeComponent and the explanation
      // label is added to it below.
      InitializeComponent();
      Icon = descriptor.ProductIcon;
      var explanationText = GetExplanationText();
      var textControl = new RichTextLabel(explanationText, uiApplication) { Margin = new Padding(5, 5, 5, 5) };
      myPanel.Controls.Add(textControl);
    }

    private static RichTextBlock GetExplanationText()
    {
      var textBlock = new RichTextBlock
      {
        new RichText("Help Improve dotTrace", new TextStyle(FontStyle.Bold)),
        "Submit anonymous usage statistics to help us make better releases and refine the most important areas of our product.",
        " ",
        "If you agree to participate in the program, dotTrace will anonymously send:",
        "  * Information about which product features you use",
        "  * General statistics (number of files, file types) of the solutions you're working on ",
        "  * General information about your hardware configuration (e.g. amount of RAM, CPU speed and number of cores)",
        "  * General information about your software configuration (e.g. OS version)",
        " ",
        "dotTrace WILL NOT send:",
        "  * Any personally identifiable information (user name, license, YouTrack/ JIRA login, e-mail etc.)",
        "  * Any information identifying your snapshot structure (e.g. source code, type names, module names)",
        " ",
        "Participating in this program will help us better define the most/least used features and configurations in which dotTrace is used. ",
        "Collecting this information will not affect performance of dotTrace"
      };
      return textBlock;
    }

    /// <summary>
    /// Wired to both radio buttons, so checking either one re-evaluates whether OK is enabled.
    /// </summary>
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
      // With neither radio checked, OK cannot be pressed.
      myButtonOK.Enabled = myParticipateRadio.Checked || myDoNotParticipateRadio.Checked;
    }

    private void myButtonOK_Click(object sender, EventArgs e)
    {
      // Runs before the dialog closes with DialogResult.OK, so Participate is already set when
      // ShowDialog returns.
      if (myParticipateRadio.Checked)
        Participate = true;
      else if (myDoNotParticipateRadio.Checked)
        Participate = false;
      else
        Participate = null;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.label2 = new Label();
      this.label1 = new Label();
      this.myPanel = new Panel();
      this.myButtonOK = new Button();
      this.myParticipateRadio = new RadioButton();
      this.myDoNotParticipateRadio = new RadioButton();
      this.myButtonCancel = new Button();
      this.SuspendLayout();
      //
      // label2
      //
      this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.label2.AutoSize = true;
      this.label2.Location = new Point(12, 299);
      this.label2.Name = "label2";
      this.label2.Size = new Size(367, 13);
      this.label2.TabIndex = 7;
      this.label2.Text = "You can always change your setting on the dotTrace Feedback option page";
      //
      // label1
      //
      this.label1.Location = new Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Size = new Size(100, 23);
      this.label1.TabIndex = 0;
      //
      // myPanel
      //
      this.myPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.myPanel.Location = new Point(12, 12);
      this.myPanel.Name = "myPanel";
      this.myPanel.Padding = new Padding(2);
      this.myPanel.Size = new Size(715, 232);
      this.myPanel.TabIndex = 4;
      //
      // myButtonOK
      //
      this.myButtonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.myButtonOK.DialogResult = DialogResult.OK;
      this.myButtonOK.Location = new Point(575, 320);
      this.myButtonOK.Name = "myButtonOK";
      this.myButtonOK.Size = new Size(75, 23);
      this.myButtonOK.TabIndex = 6;
      this.myButtonOK.Text = "OK";
      this.myButtonOK.UseVisualStyleBackColor = true;
      this.myButtonOK.Click += new EventHandler(this.myButtonOK_Click);
      //
      // myParticipateRadio
      //
      this.myParticipateRadio.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.myParticipateRadio.AutoSize = true;
      this.myParticipateRadio.Location = new Point(12, 250);
      this.myParticipateRadio.Name = "myParticipateRadio";
      this.myParticipateRadio.Size = new Size(329, 17);
      this.myParticipateRadio.TabIndex = 8;
      this.myParticipateRadio.Text = "Yes, participate anonymously in the dotTrace Feedback program";
      this.myParticipateRadio.UseVisualStyleBackColor = true;
      this.myParticipateRadio.CheckedChanged += new EventHandler(this.myParticipateRadio_CheckedChanged);
      //
      // myDoNotParticipateRadio
      //
      this.myDoNotParticipateRadio.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.myDoNotParticipateRadio.AutoSize = true;
      this.myDoNotParticipateRadio.Location = new Point(12, 273);
      this.myDoNotParticipateRadio.Name = "myDoNotParticipateRadio";
      this.myDoNotParticipateRadio.Size = new Size(180, 17);
      this.myDoNotParticipateRadio.TabIndex = 9;
      this.myDoNotParticipateRadio.Text = "No, I would not like to participate";
      this.myDoNotParticipateRadio.UseVisualStyleBackColor = true;
      this.myDoNotParticipateRadio.CheckedChanged += new EventHandler(this.myParticipateRadio_CheckedChanged);
      //
      // myButtonCancel
      //
      this.myButtonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.myButtonCancel.DialogResult = DialogResult.Cancel;
      this.myButtonCancel.Location = new Point(656, 320);
      this.myButtonCancel.Name = "myButtonCancel";
      this.myButtonCancel.Size = new Size(75, 23);
      this.myButtonCancel.TabIndex = 10;
      this.myButtonCancel.Text = "Cancel";
      this.myButtonCancel.UseVisualStyleBackColor = true;
      //
      // ProductUsageFeedbackForm
      //
      this.AcceptButton = this.myButtonOK;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoValidate = AutoValidate.EnableAllowFocusChange;
      this.CancelButton = this.myButtonCancel;
      this.ClientSize = new Size(739, 355);
      this.Controls.Add(this.myButtonCancel);
      this.Controls.Add(this.myDoNotParticipateRadio);
      this.Controls.Add(this.myParticipateRadio);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.myButtonOK);
      this.Controls.Add(this.myPanel);
      this.Controls.Add(this.label1);
      this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ProductUsageFeedbackForm";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "dotTrace Feedback";
      this.Load += new EventHandler(this.ProductUsageFeedbackForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
