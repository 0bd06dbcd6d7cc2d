/*
 * Help provider that ignores the keyword and help kind, opens the offline help file when it
 * exists, and reports whether it handled the request.
 */
using System;
using JetBrains.Annotations;
using JetBrains.UI.Application;
using JetBrains.Util.Lazy;

namespace JetBrains.dotTrace.Components
{
  public class DotTraceLocalHelp : IShowHelp
  {
    private readonly Lazy<OfflineHelp> myOfflineHelp;

    public DotTraceLocalHelp([NotNull] Lazy<OfflineHelp> offlinehelp)
    {
      if (offlinehelp == null)
        throw new ArgumentNullException("offlinehelp");

      myOfflineHelp = offlinehelp;
    }

    double IShowHelp.Priority {
      get
      {
        return 0;
      }
    }

    /// <summary>
    /// Declares only the Verbal kind; a new array is returned on each read.
    /// </summary>
    HelpSystem.HelpKind[] IShowHelp.SupportedKinds {
      get
      {
        return new[] {HelpSystem.HelpKind.Verbal};
      }
    }

    bool IShowHelp.ShowHelp(string keyword, HelpSystem.HelpKind kind)
    {
      // Returning false when the file is missing lets the caller treat the request as not handled;
      // Value creates the OfflineHelp on first use.
      if (!myOfflineHelp.Value.IsOfflineHelpFilePresent())
        return false;

      myOfflineHelp.Value.ShowOfflineHelp(null);
      return true;
    }
  }
}
