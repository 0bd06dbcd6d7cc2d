namespace JetBrains.dotTrace.SnapShotViews.Performance.Folding
{
  /// <summary>A node that stands for the calls folded away for taking no time; it shows no facts of a call of its own.</summary>
  public abstract class ZeroFoldedNode
  {
  }
}
