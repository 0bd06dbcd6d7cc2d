namespace JetBrains.dotTrace.Viewer.ActivityTracking.UI
{
  partial class ProductUsageFeedbackForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.myPanel = new System.Windows.Forms.Panel();
      this.myButtonOK = new System.Windows.Forms.Button();
      this.myParticipateRadio = new System.Windows.Forms.RadioButton();
      this.myDoNotParticipateRadio = new System.Windows.Forms.RadioButton();
      this.myButtonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label2
      // 
      this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(12, 299);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(367, 13);
      this.label2.TabIndex = 7;
      this.label2.Text = "You can always change your setting on the dotTrace Feedback option page";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(100, 23);
      this.label1.TabIndex = 0;
      // 
      // myPanel
      // 
      this.myPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.myPanel.Location = new System.Drawing.Point(12, 12);
      this.myPanel.Name = "myPanel";
      this.myPanel.Padding = new System.Windows.Forms.Padding(2);
      this.myPanel.Size = new System.Drawing.Size(715, 232);
      this.myPanel.TabIndex = 4;
      // 
      // myButtonOK
      // 
      this.myButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.myButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.myButtonOK.Location = new System.Drawing.Point(575, 320);
      this.myButtonOK.Name = "myButtonOK";
      this.myButtonOK.Size = new System.Drawing.Size(75, 23);
      this.myButtonOK.TabIndex = 6;
      this.myButtonOK.Text = "OK";
      this.myButtonOK.UseVisualStyleBackColor = true;
      this.myButtonOK.Click += new System.EventHandler(this.myButtonOK_Click);
      // 
      // myParticipateRadio
      // 
      this.myParticipateRadio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.myParticipateRadio.AutoSize = true;
      this.myParticipateRadio.Location = new System.Drawing.Point(12, 250);
      this.myParticipateRadio.Name = "myParticipateRadio";
      this.myParticipateRadio.Size = new System.Drawing.Size(329, 17);
      this.myParticipateRadio.TabIndex = 8;
      this.myParticipateRadio.Text = "Yes, participate anonymously in the dotTrace Feedback program";
      this.myParticipateRadio.UseVisualStyleBackColor = true;
      this.myParticipateRadio.CheckedChanged += new System.EventHandler(this.myParticipateRadio_CheckedChanged);
      // 
      // myDoNotParticipateRadio
      // 
      this.myDoNotParticipateRadio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.myDoNotParticipateRadio.AutoSize = true;
      this.myDoNotParticipateRadio.Location = new System.Drawing.Point(12, 273);
      this.myDoNotParticipateRadio.Name = "myDoNotParticipateRadio";
      this.myDoNotParticipateRadio.Size = new System.Drawing.Size(180, 17);
      this.myDoNotParticipateRadio.TabIndex = 9;
      this.myDoNotParticipateRadio.Text = "No, I would not like to participate";
      this.myDoNotParticipateRadio.UseVisualStyleBackColor = true;
      this.myDoNotParticipateRadio.CheckedChanged += new System.EventHandler(this.myParticipateRadio_CheckedChanged);
      // 
      // myButtonCancel
      // 
      this.myButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.myButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.myButtonCancel.Location = new System.Drawing.Point(656, 320);
      this.myButtonCancel.Name = "myButtonCancel";
      this.myButtonCancel.Size = new System.Drawing.Size(75, 23);
      this.myButtonCancel.TabIndex = 10;
      this.myButtonCancel.Text = "Cancel";
      this.myButtonCancel.UseVisualStyleBackColor = true;
      // 
      // ProductUsageFeedbackForm
      // 
      this.AcceptButton = this.myButtonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
      this.CancelButton = this.myButtonCancel;
      this.ClientSize = new System.Drawing.Size(739, 355);
      this.Controls.Add(this.myButtonCancel);
      this.Controls.Add(this.myDoNotParticipateRadio);
      this.Controls.Add(this.myParticipateRadio);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.myButtonOK);
      this.Controls.Add(this.myPanel);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ProductUsageFeedbackForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "dotTrace Feedback";
      this.Load += new System.EventHandler(this.ProductUsageFeedbackForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Panel myPanel;
    private System.Windows.Forms.Button myButtonOK;
    private System.Windows.Forms.RadioButton myParticipateRadio;
    private System.Windows.Forms.RadioButton myDoNotParticipateRadio;
    private System.Windows.Forms.Button myButtonCancel;
    private System.Windows.Forms.Label label2;
  }
}
