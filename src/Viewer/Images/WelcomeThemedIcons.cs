using System.Diagnostics.CodeAnalysis;

namespace JetBrains.dotTrace.Src.Viewer.Images
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  public sealed partial class WelcomeThemedIcons
  {
  }
}
