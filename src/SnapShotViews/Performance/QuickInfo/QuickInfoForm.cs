using System.Collections.Generic;
using System.Windows.Forms;

namespace JetBrains.dotTrace.SnapShotViews.Performance.QuickInfo
{
  /// <summary>A form of facts about a node; <see cref="IsContentChanged"/> says whether the user changed what the views show.</summary>
  public class QuickInfoFormBase : Form
  {
    public bool IsContentChanged { get; protected set; }
  }

  /// <summary>The facts of a node, a name and a value a line.</summary>
  public class QuickInfoForm : QuickInfoFormBase
  {
    public QuickInfoForm(string title, IEnumerable<KeyValuePair<string, string>> facts)
    {
      Text = title;
      Name = "QuickInfoForm";
      FormBorderStyle = FormBorderStyle.SizableToolWindow;
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      ClientSize = new System.Drawing.Size(480, 200);
      var list = new ListView {Name = "Facts", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None};
      list.Columns.Add("Name", 120);
      list.Columns.Add("Value", 340);
      foreach (var fact in facts) list.Items.Add(new ListViewItem(new[] {fact.Key, fact.Value}));
      var ok = new Button {Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom};
      Controls.Add(list);
      Controls.Add(ok);
      AcceptButton = CancelButton = ok;
    }
  }
}
