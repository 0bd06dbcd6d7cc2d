/*
 * Base for tool windows that show lines of text in a read-only monospaced box. The constructor
 * registers a factory for the box and an update callback that joins GetLines with newlines into
 * it. Shared helpers format times and shares alike for each subclass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.Application.UI.ToolWindowManagement;

namespace JetBrains.dotTrace.ViewingServices.ToolWindows
{
  /// <summary>A tool window of figures: lines of text computed from the data context of the focused control, kept up to
  /// date while the window shows.</summary>
  public abstract class TextToolWindow
  {
    protected TextToolWindow(Lifetime lifetime, ToolWindowManager manager, ToolWindowDescriptor descriptor)
    {
      // Both lambdas share this variable, so the update callback needs the factory to have run
      // first.
      TextBox box = null;
      manager.Register(lifetime, descriptor, windowLifetime => box = new TextBox
      {
        Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill,
        Font = new Font(FontFamily.GenericMonospace, 9), Name = GetType().Name
      }, context =>
      {
        var text = string.Join(Environment.NewLine, GetLines(context));
        // An unchanged text is not set again.
        if (box.Text != text) box.Text = text;
      });
    }

    protected abstract IEnumerable<string> GetLines(IDataContext context);

    protected static string Milliseconds(double time)
    {
      // Uses the invariant culture and at most three decimals: 12.5 gives "12.5 ms", 0.0004 gives
      // "0 ms".
      return time.ToString("0.###", CultureInfo.InvariantCulture) + " ms";
    }

    protected static string Percent(double part, double whole)
    {
      // A whole of zero or less gives "0.00%"; 1 of 4 gives "25.00%".
      return (whole > 0 ? part * 100 / whole : 0).ToString("0.00", CultureInfo.InvariantCulture) + "%";
    }
  }
}
