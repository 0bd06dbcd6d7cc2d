/*
 * Holds fixed colours as static read-only values, created once when the class loads.
 */
using System.Drawing;

namespace JetBrains.dotTrace.UI
{
  /// <summary>The viewer's own colours.</summary>
  public static class DotTraceColorTable
  {
    public static readonly Color GeneralBackgroundTabsColor = Color.FromArgb(0xE8, 0xEC, 0xF2);
  }
}
