/*
 * Modal exit dialog. The Export... button is the accept button and returns DialogResult.Yes. The
 * OK button is the cancel button and returns Cancel. The message text comes from the form's
 * resources, and after ShowDialog the caller reads IsDontShowAgainChecked to learn the checkbox
 * state.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JetBrains.dotTrace.Viewer.Impl
{
  public class ExportOnExitConfirmationForm : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;

    public ExportOnExitConfirmationForm()
    {
      InitializeComponent();
    }

    public bool IsDontShowAgainChecked
    {
      // Only the Checked state counts as true.
      get { return _checkShowAgain.CheckState == CheckState.Checked; }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportOnExitConfirmationForm));
      this.textBox1 = new System.Windows.Forms.TextBox();
      this._checkShowAgain = new System.Windows.Forms.CheckBox();
      this._btnOk = new System.Windows.Forms.Button();
      this._btnExport = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // textBox1
      // 
      this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.textBox1.Location = new System.Drawing.Point(12, 13);
      this.textBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.textBox1.Multiline = true;
      this.textBox1.Name = "textBox1";
      this.textBox1.ReadOnly = true;
      this.textBox1.Size = new System.Drawing.Size(649, 81);
      this.textBox1.TabIndex = 1;
      this.textBox1.TabStop = false;
      this.textBox1.Text = resources.GetString("textBox1.Text");
      // 
      // _checkShowAgain
      // 
      this._checkShowAgain.AutoSize = true;
      this._checkShowAgain.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._checkShowAgain.Location = new System.Drawing.Point(12, 101);
      this._checkShowAgain.Name = "_checkShowAgain";
      this._checkShowAgain.Size = new System.Drawing.Size(223, 22);
      this._checkShowAgain.TabIndex = 3;
      this._checkShowAgain.Text = "Do not show this message again";
      this._checkShowAgain.UseVisualStyleBackColor = true;
      // 
      // _btnOk
      // 
      this._btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._btnOk.Location = new System.Drawing.Point(503, 101);
      this._btnOk.Name = "_btnOk";
      this._btnOk.Size = new System.Drawing.Size(75, 26);
      this._btnOk.TabIndex = 1;
      this._btnOk.Text = "OK";
      this._btnOk.UseVisualStyleBackColor = true;
      // 
      // _btnExport
      // 
      this._btnExport.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this._btnExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._btnExport.Location = new System.Drawing.Point(584, 101);
      this._btnExport.Name = "_btnExport";
      this._btnExport.Size = new System.Drawing.Size(75, 26);
      this._btnExport.TabIndex = 2;
      this._btnExport.Text = "Export...";
      this._btnExport.UseVisualStyleBackColor = true;
      // 
      // ExportOnExitConfirmationForm
      // 
      this.AcceptButton = this._btnExport;
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._btnOk;
      this.ClientSize = new System.Drawing.Size(671, 137);
      this.ControlBox = false;
      this.Controls.Add(this._btnExport);
      this.Controls.Add(this._btnOk);
      this.Controls.Add(this._checkShowAgain);
      this.Controls.Add(this.textBox1);
      this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ExportOnExitConfirmationForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Snapshot Export On Exit";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.TextBox textBox1;
    /// <summary>
    /// Read through IsDontShowAgainChecked after the dialog closes.
    /// </summary>
    private System.Windows.Forms.CheckBox _checkShowAgain;
    private System.Windows.Forms.Button _btnOk;
    private System.Windows.Forms.Button _btnExport;
    #endregion
  }
}
