using JetBrains.SourceView.SourceServices.Interface;

namespace JetBrains.dotTrace.SnapShotApi.Providers
{
  /// <summary>The source file a function is written in, and its line there, as the snapshot names them.</summary>
  public interface IFunctionFilenameProvider : ISourceFileProvider
  {
  }
}
