using System;

namespace JetBrains.dotTrace.Starter
{
  /// <summary>The splash shown while the application starts; disposing it closes the splash.</summary>
  public interface ISplashController : IDisposable
  {
  }
}
