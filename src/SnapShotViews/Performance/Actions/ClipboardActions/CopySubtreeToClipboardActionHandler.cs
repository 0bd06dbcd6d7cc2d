/*
 * Copies the current tree's subtree to the clipboard as both plain text and RTF. Execute walks the
 * tree through the traversal provider and feeds each node to RichTextPresenterActivator, which
 * appends one indented rich-text line per node. The collected text is then stored as Text with
 * CRLF line endings and converted to RTF through a temporary RichTextBox. Any exception during
 * traversal or clipboard access is caught and reported in a message box over the main window.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.UI;
using JetBrains.UI.Application;
using JetBrains.UI.RichText;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Performance;
using DataConstants = JetBrains.dotTrace.SnapShotViews.Model.DataConstants;

namespace JetBrains.dotTrace.SnapShotViews.Performance.Actions.ClipboardActions
{
  [Action("Copy Subtree")]
  public class CopySubtreeToClipboardActionHandler : IActionHandler
  {
    private const string cMessage = "Failed to copy subtree to the clipboard";

    public bool Update(
      IDataContext context,
      ActionPresentation presentation,
      DelegateUpdate nextUpdate)
    {
      // Enabled only when the context supplies both a tree traversal provider and a rich-text node
      // presenter.
      return context.GetData<ITreeTraversalProvider>(DataConstants.TreeTraversalProvider) != null && context.GetData<IRichTextNodePresenter<ICallTreeNode<IMeasureNode>>>(PerformanceDataConstants.RichTextPresenter) != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ITreeTraversalProvider traverser = context.GetData<ITreeTraversalProvider>(DataConstants.TreeTraversalProvider);
      IRichTextNodePresenter<ICallTreeNode<IMeasureNode>> presenter = context.GetData<IRichTextNodePresenter<ICallTreeNode<IMeasureNode>>>(PerformanceDataConstants.RichTextPresenter);
      CopySubtreeToClipboardActionHandler.RichTextPresenterActivator richTextPresenterActivator = new CopySubtreeToClipboardActionHandler.RichTextPresenterActivator(presenter, traverser);
      try
      {
        // The traversal must finish before Text or RichText are read, since both are built from
        // the lines gathered here.
        traverser.TraverseTree(new AbstractTreeNodeAction(richTextPresenterActivator.ConstructRichTextLine));
        DataObject dataObject = new DataObject();
        // The plain-text format gets Windows line breaks by turning each "\n" into "\r\n".
        dataObject.SetData(DataFormats.Text, richTextPresenterActivator.Text.Replace("\n", "\r\n"));
        dataObject.SetData(DataFormats.Rtf, richTextPresenterActivator.RichText);
        Clipboard.SetDataObject(dataObject);
      }
      catch
      {
        // The main window is looked up only on failure, so the message box has an owner.
        IMainWindow mainWindow = context.GetData<ComponentContainerForFactoring>(JetBrains.Application.DataContext.ApplicationDataConstants.ComponentContainerForFactoring).Container.GetComponent<IMainWindow>();
        MessageBox.Show(mainWindow, cMessage, "Copy Failure", MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Collects one indented rich-text line per visited node for a single Execute call, then gives
    /// the result as plain text or RTF.
    /// </summary>
    private class RichTextPresenterActivator
    {
      private const string cPresentationFontFamily = "Courier New";
      private const float cPresentationFontSize = 10f;
      /// <summary>
      /// Built up by ConstructRichTextLine and null until the first node is visited.
      /// </summary>
      private RichText result;
      private RichTextBox myBoxConvertor;
      private readonly AbstractTreeNode myTreeRoot;
      private readonly IRichTextNodePresenter<ICallTreeNode<IMeasureNode>> myPresenter;

      public RichTextPresenterActivator(
        IRichTextNodePresenter<ICallTreeNode<IMeasureNode>> presenter,
        ITreeTraversalProvider traverser)
      {
        this.myPresenter = presenter;
        // The traversal root is kept so indentation is measured from the root's level, not from
        // absolute depth.
        this.myTreeRoot = (AbstractTreeNode) traverser.Root;
      }

      public void ConstructRichTextLine(IAbstractTreeNode treeNode)
      {
        AbstractTreeNode abstractTreeNode = (AbstractTreeNode) treeNode;
        // A null node is skipped; a node that is not an AbstractTreeNode makes the cast above
        // throw.
        if (abstractTreeNode == null)
          return;
        RichText line = this.myPresenter.RepresentNode(treeNode);
        // Two spaces per level below the root: a node at level 5 under a root at level 3 gets 4
        // spaces.
        RichText indent = new RichText(new string(' ', (abstractTreeNode.Level - this.myTreeRoot.Level) * 2));
        this.result += indent + line;
      }

      /// <summary>The text in RTF.</summary>
      public string RichText
      {
        get
        {
          // A new box is created on each read and disposed below, so repeated reads do not share
          // state.
          this.myBoxConvertor = new RichTextBox()
          {
            Font = new Font(cPresentationFontFamily, cPresentationFontSize)
          };
          // Caches one Font per FontStyle so each styled part reuses a font. Regular maps to the
          // box's base font.
          Dictionary<FontStyle, Font> dictionary = new Dictionary<FontStyle, Font>()
          {
            {
              FontStyle.Regular,
              this.myBoxConvertor.Font
            }
          };
          // The plain text is set first so that each formatted part's Offset and Length select the
          // matching characters.
          this.myBoxConvertor.Text = (string) this.result;
          Font font;
          foreach (RichString formattedPart in this.result.GetFormattedParts())
          {
            this.myBoxConvertor.Select(formattedPart.Offset, formattedPart.Length);
            this.myBoxConvertor.SelectionColor = formattedPart.Style.ForegroundColor;
            // TryGetValue leaves font null when the style is not cached, which makes the check
            // below create and cache it.
            dictionary.TryGetValue(formattedPart.Style.FontStyle, out font);
            if (font == null)
            {
              font = new Font(this.myBoxConvertor.Font, formattedPart.Style.FontStyle);
              dictionary.Add(formattedPart.Style.FontStyle, font);
            }
            this.myBoxConvertor.SelectionFont = font;
          }
          // Rtf is read before the box is disposed.
          string rtf = this.myBoxConvertor.Rtf;
          this.myBoxConvertor.Dispose();
          // Disposes every cached font, including the base Regular font, after the box that used
          // them.
          foreach (Font usedFont in dictionary.Values)
            usedFont.Dispose();
          return rtf;
        }
      }

      /// <summary>
      /// Unformatted text, used for the plain-text clipboard format.
      /// </summary>
      public string Text => this.result.Text;
    }
  }
}
