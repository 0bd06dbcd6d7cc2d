/*
 * Shows debug details for the call-tree storage nodes behind one function in a modeless window.
 * The constructor stores the snapshot, builds the controls, and then fills them from the nodes.
 * The offsets list shows any top nodes first, then a dashed separator, then the remaining nodes.
 * The side labels show the id, the node count, the top-node count and a recursion count that the
 * snapshot works out by walking under each top node. A dump button copies the list text to the
 * console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.DotTrace.DalInterface.Performance.CallTree;

namespace JetBrains.dotTrace.Actions
{
  public class DebugPropertiesForm : Form
  {
    public DebugPropertiesForm(FunctionId fid, PerformanceSnapshot host, IEnumerable<CallTreeSectionNode> storageNodes)
    {
      _host = host;

      InitializeComponent();
      // This must run after InitializeComponent, because it writes into the list box and labels
      // that method creates.
      InitializeContent(fid, storageNodes);
    }

    private void InitializeContent(FunctionId fid, IEnumerable<CallTreeSectionNode> storageNodes)
    {
      var recursiveNodeFound = false;

      // The copy gives FindTopNodes a list to work on and a total count. The second loop below
      // enumerates storageNodes again.
      var allNodesList = new List<CallTreeSectionNode>(storageNodes);

      var topStorageNodesList = allNodesList.FindTopNodes();
      var topStorageNodesSet = new HashSet<CallTreeSectionNode>(topStorageNodesList);
      // The top-node section appears only when FindTopNodes returns fewer nodes than it was given.
      // For example, 5 nodes with 2 top nodes list those 2, the separator, and then the other 3.
      var containsTopNodes = topStorageNodesList.Count != allNodesList.Count;
      this._lblTopNodesNumber.Visible = this._lblTopNodes.Visible = containsTopNodes;
      if (containsTopNodes)
      {
        foreach (var item in topStorageNodesList)
        {
          _listOffsets.Items.Add(GetTextFromNode(item));
          recursiveNodeFound = recursiveNodeFound || item.IsRecursive;
        }

        _listOffsets.Items.Add("------------");
        // The label shows the count of distinct top nodes, because it reads the set and not the
        // list.
        _lblTopNodesNumber.Text = topStorageNodesSet.Count.ToString();
      }

      foreach (var item in storageNodes)
      {
        // Nodes already shown in the top section are skipped, so each node is listed once.
        if (!containsTopNodes || !topStorageNodesSet.Contains(item))
        {
          _listOffsets.Items.Add(GetTextFromNode(item));
          recursiveNodeFound = recursiveNodeFound || item.IsRecursive;
        }
      }

      _lblFIdValue.Text = fid.ToString();
      _lblOffsetsNumberValue.Text = allNodesList.Count.ToString();
      _lblOffsets.Text = "Offsets (" + allNodesList.Count + "):";

      // The count stays 0 unless a listed node is marked recursive.
      var recursiveNodesUnderCount = 0;
      if (recursiveNodeFound)
      {
        var instancesFromTopNodes = 0;
        foreach (var item in topStorageNodesList)
        {
          var totalInstancesUnderNode = _host.CalcNodesUnderTheRoot(item.Node, item.FuId, false);
          // Each top node counts itself (+1) plus the instances under it. With 2 top nodes having
          // 3 and 1 under them and 5 nodes in all, the result is (4 + 2) - 5 = 1.
          instancesFromTopNodes += totalInstancesUnderNode + 1;
        }
        recursiveNodesUnderCount = instancesFromTopNodes - allNodesList.Count;
      }

      _lblRecursiveInstancesUnder.Text = recursiveNodesUnderCount.ToString();
    }


    private static string GetTextFromNode(CallTreeSectionNode node)
    {
      // A non-recursive node gets two spaces where a recursive one gets "R ", so the offset
      // columns stay aligned.
      return (node.IsRecursive
               ? "R "
               : "  ") + TuneRepresentation(node.Offset) + " ← " + TuneRepresentation(node.LeftOffset) + " (↑ " + TuneRepresentation(node.ParentOffset) + "), time: " + node.TotalTime;
    }

    private static string TuneRepresentation(CallTreeSectionOffset offset)
    {
      var str = offset.ToString();
      // The longer prefix is tested first. A string starting with ten zeros loses all ten instead
      // of only eight.
      if (str.StartsWith("0000000000"))
      {
        str = str.Substring(10);
      }
      else if (str.StartsWith("00000000"))
      {
        str = str.Substring(8);
      }
      return str;
    }

    private void _btnOK_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
      Close();
    }

    private readonly PerformanceSnapshot _host;

    /// <summary>
    /// Writes each list line, including the separator, to the console in display order.
    /// </summary>
    private void _btnDump_Click(object sender, EventArgs e)
    {
      Console.WriteLine("Offsets dump:");
      foreach (var str in _listOffsets.Items)
      {
        Console.WriteLine(str.ToString());
      }
      Console.WriteLine("-------------");
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// _btnOK is both the AcceptButton and the CancelButton, so Enter and Escape close the form the
    /// same way the Close button does.
    /// </summary>
    private void InitializeComponent()
    {
      this._lblFId = new Label();
      this._lblFIdValue = new Label();
      this._lblOffsetsNumber = new Label();
      this._lblOffsetsNumberValue = new Label();
      this._lblSectionsNumber = new Label();
      this._lblSectionsNumberValue = new Label();
      this._lblOffsets = new Label();
      this._listOffsets = new ListBox();
      this._btnOK = new Button();
      this._grpStorageProps = new GroupBox();
      this._lblTopNodes = new Label();
      this.label1 = new Label();
      this._lblTopNodesNumber = new Label();
      this._lblRecursiveInstancesUnder = new Label();
      this._btnDump = new Button();
      this._grpStorageProps.SuspendLayout();
      this.SuspendLayout();
      // 
      // _lblFId
      // 
      this._lblFId.AutoSize = true;
      this._lblFId.FlatStyle = FlatStyle.System;
      this._lblFId.Location = new Point(6, 16);
      this._lblFId.Name = "_lblFId";
      this._lblFId.Size = new Size(18, 13);
      this._lblFId.TabIndex = 0;
      this._lblFId.Text = "id:";
      // 
      // _lblFIdValue
      // 
      this._lblFIdValue.AutoSize = true;
      this._lblFIdValue.FlatStyle = FlatStyle.System;
      this._lblFIdValue.Location = new Point(80, 16);
      this._lblFIdValue.Name = "_lblFIdValue";
      this._lblFIdValue.Size = new Size(27, 13);
      this._lblFIdValue.TabIndex = 1;
      this._lblFIdValue.Text = "N/A";
      // 
      // _lblOffsetsNumber
      // 
      this._lblOffsetsNumber.AutoSize = true;
      this._lblOffsetsNumber.FlatStyle = FlatStyle.System;
      this._lblOffsetsNumber.Location = new Point(6, 37);
      this._lblOffsetsNumber.Name = "_lblOffsetsNumber";
      this._lblOffsetsNumber.Size = new Size(53, 13);
      this._lblOffsetsNumber.TabIndex = 2;
      this._lblOffsetsNumber.Text = "Offsets #:";
      // 
      // _lblOffsetsNumberValue
      // 
      this._lblOffsetsNumberValue.AutoSize = true;
      this._lblOffsetsNumberValue.FlatStyle = FlatStyle.System;
      this._lblOffsetsNumberValue.Location = new Point(80, 37);
      this._lblOffsetsNumberValue.Name = "_lblOffsetsNumberValue";
      this._lblOffsetsNumberValue.Size = new Size(27, 13);
      this._lblOffsetsNumberValue.TabIndex = 3;
      this._lblOffsetsNumberValue.Text = "N/A";
      // 
      // _lblSectionsNumber
      // 
      this._lblSectionsNumber.AutoSize = true;
      this._lblSectionsNumber.FlatStyle = FlatStyle.System;
      this._lblSectionsNumber.Location = new Point(6, 56);
      this._lblSectionsNumber.Name = "_lblSectionsNumber";
      this._lblSectionsNumber.Size = new Size(61, 13);
      this._lblSectionsNumber.TabIndex = 4;
      this._lblSectionsNumber.Text = "Sections #:";
      // 
      // _lblSectionsNumberValue
      // 
      this._lblSectionsNumberValue.AutoSize = true;
      this._lblSectionsNumberValue.FlatStyle = FlatStyle.System;
      this._lblSectionsNumberValue.Location = new Point(80, 56);
      this._lblSectionsNumberValue.Name = "_lblSectionsNumberValue";
      this._lblSectionsNumberValue.Size = new Size(27, 13);
      this._lblSectionsNumberValue.TabIndex = 5;
      this._lblSectionsNumberValue.Text = "N/A";
      // 
      // _lblOffsets
      // 
      this._lblOffsets.AutoSize = true;
      this._lblOffsets.FlatStyle = FlatStyle.System;
      this._lblOffsets.Location = new Point(227, 9);
      this._lblOffsets.Name = "_lblOffsets";
      this._lblOffsets.Size = new Size(43, 13);
      this._lblOffsets.TabIndex = 6;
      this._lblOffsets.Text = "Offsets:";
      // 
      // _listOffsets
      // 
      this._listOffsets.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this._listOffsets.FormattingEnabled = true;
      this._listOffsets.IntegralHeight = false;
      this._listOffsets.Location = new Point(230, 25);
      this._listOffsets.Name = "_listOffsets";
      this._listOffsets.SelectionMode = SelectionMode.None;
      this._listOffsets.Size = new Size(589, 291);
      this._listOffsets.TabIndex = 7;
      // 
      // _btnOK
      // 
      this._btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this._btnOK.DialogResult = DialogResult.OK;
      this._btnOK.FlatStyle = FlatStyle.System;
      this._btnOK.Location = new Point(744, 322);
      this._btnOK.Name = "_btnOK";
      this._btnOK.Size = new Size(75, 23);
      this._btnOK.TabIndex = 8;
      this._btnOK.Text = "Close";
      this._btnOK.UseVisualStyleBackColor = true;
      this._btnOK.Click += this._btnOK_Click;
      // 
      // _grpStorageProps
      // 
      this._grpStorageProps.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this._grpStorageProps.Controls.Add(this._lblTopNodes);
      this._grpStorageProps.Controls.Add(this.label1);
      this._grpStorageProps.Controls.Add(this._lblFId);
      this._grpStorageProps.Controls.Add(this._lblFIdValue);
      this._grpStorageProps.Controls.Add(this._lblOffsetsNumber);
      this._grpStorageProps.Controls.Add(this._lblOffsetsNumberValue);
      this._grpStorageProps.Controls.Add(this._lblTopNodesNumber);
      this._grpStorageProps.Controls.Add(this._lblRecursiveInstancesUnder);
      this._grpStorageProps.Controls.Add(this._lblSectionsNumberValue);
      this._grpStorageProps.Controls.Add(this._lblSectionsNumber);
      this._grpStorageProps.FlatStyle = FlatStyle.System;
      this._grpStorageProps.Location = new Point(12, 9);
      this._grpStorageProps.Name = "_grpStorageProps";
      this._grpStorageProps.Size = new Size(209, 307);
      this._grpStorageProps.TabIndex = 9;
      this._grpStorageProps.TabStop = false;
      this._grpStorageProps.Text = "Snapshot Properties";
      // 
      // _lblTopNodes
      // 
      this._lblTopNodes.AutoSize = true;
      this._lblTopNodes.FlatStyle = FlatStyle.System;
      this._lblTopNodes.Location = new Point(6, 100);
      this._lblTopNodes.Name = "_lblTopNodes";
      this._lblTopNodes.Size = new Size(63, 13);
      this._lblTopNodes.TabIndex = 7;
      this._lblTopNodes.Text = "Top Nodes:";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.FlatStyle = FlatStyle.System;
      this.label1.Location = new Point(6, 78);
      this.label1.Name = "label1";
      this.label1.Size = new Size(70, 13);
      this.label1.TabIndex = 6;
      this.label1.Text = "Rec # under:";
      // 
      // _lblTopNodesNumber
      // 
      this._lblTopNodesNumber.AutoSize = true;
      this._lblTopNodesNumber.FlatStyle = FlatStyle.System;
      this._lblTopNodesNumber.Location = new Point(80, 100);
      this._lblTopNodesNumber.Name = "_lblTopNodesNumber";
      this._lblTopNodesNumber.Size = new Size(27, 13);
      this._lblTopNodesNumber.TabIndex = 5;
      this._lblTopNodesNumber.Text = "N/A";
      // 
      // _lblRecursiveInstancesUnder
      // 
      this._lblRecursiveInstancesUnder.AutoSize = true;
      this._lblRecursiveInstancesUnder.FlatStyle = FlatStyle.System;
      this._lblRecursiveInstancesUnder.Location = new Point(80, 78);
      this._lblRecursiveInstancesUnder.Name = "_lblRecursiveInstancesUnder";
      this._lblRecursiveInstancesUnder.Size = new Size(27, 13);
      this._lblRecursiveInstancesUnder.TabIndex = 5;
      this._lblRecursiveInstancesUnder.Text = "N/A";
      // 
      // _btnDump
      // 
      this._btnDump.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this._btnDump.FlatStyle = FlatStyle.System;
      this._btnDump.Location = new Point(631, 322);
      this._btnDump.Name = "_btnDump";
      this._btnDump.Size = new Size(75, 23);
      this._btnDump.TabIndex = 10;
      this._btnDump.Text = "Dump Offsets";
      this._btnDump.UseVisualStyleBackColor = true;
      this._btnDump.Click += this._btnDump_Click;
      // 
      // DebugPropertiesForm
      // 
      this.AcceptButton = this._btnOK;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this._btnOK;
      this.ClientSize = new Size(831, 356);
      this.ControlBox = false;
      this.Controls.Add(this._btnDump);
      this.Controls.Add(this._grpStorageProps);
      this.Controls.Add(this._btnOK);
      this.Controls.Add(this._listOffsets);
      this.Controls.Add(this._lblOffsets);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DebugPropertiesForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Tree Node Properties";
      this._grpStorageProps.ResumeLayout(false);
      this._grpStorageProps.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Nothing in this class assigns this field, and Dispose checks it for null before use.
    /// </summary>
    private IContainer components;
    private Label _lblFId;
    private Label _lblFIdValue;
    private Label _lblOffsetsNumber;
    private Label _lblOffsetsNumberValue;
    private Label _lblSectionsNumber;
    private Label _lblSectionsNumberValue;
    private Label _lblOffsets;
    private ListBox _listOffsets;
    private Button _btnOK;
    private GroupBox _grpStorageProps;
    private Label label1;
    private Label _lblRecursiveInstancesUnder;
    private Label _lblTopNodes;
    private Label _lblTopNodesNumber;
    private Button _btnDump;
  }
}
