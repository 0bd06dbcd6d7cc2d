// Stand-in for the platform's prompt dialog (JetBrains.UI.Controls.Dialogs.PromptWinForm) and the form validators
// (JetBrains.Application.UI.Validation.FormValidators): a Windows Forms dialog that asks for one line of text.
using System;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;

namespace JetBrains.Application.UI.Validation
{
  [ShellComponent]
  public class FormValidators
  {
  }
}

namespace JetBrains.UI.Controls.Dialogs
{
  /// <summary>Asks for one value: a label, a text box and OK / Cancel. OK is refused while the validator returns an
  /// error text, which the dialog shows.</summary>
  public class PromptWinForm : Form
  {
    private readonly IWin32Window myOwner;
    private readonly Func<string, string> myValidator;
    private readonly TextBox myText;
    private readonly Label myError = new Label {Dock = DockStyle.Top, ForeColor = System.Drawing.Color.Red, AutoSize = true};

    public PromptWinForm(IWin32Window owner, string title, string label, string defaultValue, Func<string, string> validator,
                         IWindowsHookManager hooks, FormValidators validators, IUIApplication application)
    {
      myOwner = owner;
      myValidator = validator;
      Text = title;
      Name = "PromptWinForm";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new System.Drawing.Size(360, 110);
      myText = new TextBox {Dock = DockStyle.Top, Text = defaultValue, Name = "Value"};
      var ok = new Button {Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right};
      var cancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right};
      var buttons = new Panel {Dock = DockStyle.Bottom, Height = 28, Controls = {ok, cancel}};
      Controls.Add(myError);
      Controls.Add(myText);
      Controls.Add(new Label {Dock = DockStyle.Top, Text = label, AutoSize = true});
      Controls.Add(buttons);
      AcceptButton = ok;
      CancelButton = cancel;
      FormClosing += (sender, e) =>
      {
        if (DialogResult != DialogResult.OK || myValidator == null) return;
        myError.Text = myValidator(myText.Text) ?? "";
        e.Cancel = myError.Text.Length > 0;
      };
    }

    /// <summary>The text the user entered.</summary>
    public string Value { get { return myText.Text; } }

    /// <summary>Shows the dialog; true when the user confirmed a valid value.</summary>
    public new bool ShowDialog()
    {
      return base.ShowDialog(myOwner) == DialogResult.OK;
    }
  }
}
