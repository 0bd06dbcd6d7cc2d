namespace JetBrains.DotTrace.DataStructures.ActivityTracking
{
  /// <summary>The viewer whose statistics a record holds.</summary>
  public enum ViewerCode
  {
    DotTrace,
  }
}
