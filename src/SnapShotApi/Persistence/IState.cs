namespace JetBrains.dotTrace.SnapShotApi.Persistence
{
  /// <summary>The state of a view of the snapshot that a change of the snapshot's data is made in.</summary>
  public interface IState
  {
  }
}
