namespace JetBrains.dotTrace.SnapShotViews.Performance.Folding
{
  /// <summary>The node that stands for the calls folded away as taking no time (folding comes with the fold commands).</summary>
  public class ZeroFoldedNode
  {
  }
}
