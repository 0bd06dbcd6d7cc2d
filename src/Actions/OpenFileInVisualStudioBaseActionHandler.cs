/*
 * Offers to open the selected function's source file in a running Visual Studio instance that has
 * that file as a project item. Update must answer quickly, so it returns a cached availability
 * flag and refreshes that flag in the background on the STA executor. The cache belongs to the
 * last file checked and is refreshed at most once a second for that file, and no second refresh
 * starts while one is running. Execute does not use the cache: it repeats the lookup synchronously
 * on the STA executor and opens the file in the editor. Both paths use TryFindAliveDevenvWithFile,
 * which treats a COM failure as no instance found.
 */
using System;
using System.Runtime.InteropServices;
using JetBrains.ActionManagement;
using JetBrains.UI.ActionsRevised;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Actions;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.SnapShotApi.Providers;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.Common.DevenvGateway.Interface;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Threading;
using System.Linq;

namespace JetBrains.SourceView.SourceViewUI.Actions
{
  [Action("Open in Visual Studio")]
  public class OpenFileInVisualStudioBaseActionHandler : IActionHandler
  {
    /// <summary>
    /// The file the cached flag belongs to. It is set on the calling thread before a background
    /// check is queued, and the check then reads it.
    /// </summary>
    private FileSystemPath mySourceFile = null;
    /// <summary>
    /// The last result of the background check. It is volatile because the STA executor writes it
    /// and Update reads it on the calling thread.
    /// </summary>
    private volatile bool myCachedIsAvailable = false;
    /// <summary>
    /// True from the moment a check is queued until that check finishes. While it is set, Update
    /// returns only the cached flag.
    /// </summary>
    private volatile bool myIsUpdating = false;

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      if (context == null)
        throw new ArgumentNullException("context");

      IDevenvGateway vsGateway = context.TryGetComponent<IDevenvGateway>();
      if (vsGateway == null)
        return false;

      IFunctionFilenameProvider filenameProvider = context.GetData(DataConstants.FunctionFilenameProvider);
      FileSystemPath fileName = filenameProvider != null ? filenameProvider.Filename : null;

      // With no file for the selected function, the action is unavailable.
      if (fileName.IsNullOrEmpty())
        return false;

      // A different file makes the old result meaningless, so the action reports false until a
      // check for the new file completes.
      if (fileName != mySourceFile)
      {
        // Drop cached old state
        myCachedIsAvailable = false;
      }

      // A check is already running, so the cached value is returned instead of queueing another
      // check.
      if (myIsUpdating)
      {
        return myCachedIsAvailable;
      }

      // This throttles checks for the same file. Example: if the last check finished at t=0.4 s, a
      // call at t=1.2 s (0.8 s later) reuses the cache, while a call at t=1.5 s queues a new
      // check.
      if (fileName == mySourceFile && (DateTime.Now - myLastUpdated).TotalSeconds < 1)
      {
        return myCachedIsAvailable;
      }

      // The busy flag and the file are set before queueing, so calls that arrive before the
      // delegate runs take the busy branch above.
      myIsUpdating = true;
      mySourceFile = fileName;
      // BeginInvoke queues the lookup and returns immediately. Lifetimes.Using ends the lifetime
      // as soon as the lookup returns.
      ThreadManager.Instance.StaExecutor.BeginInvoke("OpenInVisualStudioUpdate", delegate
                                                                                   {
                                                                                     Lifetimes.Using(lifetime =>
                                                                                                     myCachedIsAvailable = TryFindAliveDevenvWithFile(lifetime, vsGateway, mySourceFile) != null);
                                                                                     myLastUpdated = DateTime.Now;
                                                                                     myIsUpdating = false;
                                                                                   });

      // This returns the value cached before the queued check, so its result appears on a later
      // Update.
      return myCachedIsAvailable;
    }

    /// <summary>
    /// When the last background check finished. MinValue makes the elapsed time very large until
    /// the first check has completed.
    /// </summary>
    private DateTime myLastUpdated = DateTime.MinValue;

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      if (context == null)
        throw new ArgumentNullException("context");

      IDevenvGateway vsGateway = context.TryGetComponent<IDevenvGateway>();
      if (vsGateway == null)
        return;

      IFunctionFilenameProvider filenameProvider = context.GetData(DataConstants.FunctionFilenameProvider);
      FileSystemPath filename = filenameProvider != null ? filenameProvider.Filename : null;

      if (filename.IsNullOrEmpty())
        return;

      // Invoke blocks until the lookup and the open have run on the STA executor.
      ThreadManager.Instance.StaExecutor.Invoke("OpenInVisualStudioExecute", delegate
                                                                             {
                                                                               Lifetimes.Using(lifetime =>
                                                                                               {
                                                                                                 IDevenvGatewayInstance devenv = TryFindAliveDevenvWithFile(lifetime, vsGateway, filename);
                                                                                                 if (devenv != null)
                                                                                                 {
                                                                                                   // Opens the file with line and column arguments of
                                                                                                   // 0.
                                                                                                   devenv.OpenInEditor(filename.FullPath, 0, 0);
                                                                                                 }
                                                                                               });
                                                                             });
    }

    /// <summary>
    /// Returns the first IDE instance that has the file as a project item, provided that instance
    /// is alive; otherwise returns null. The lifetime is passed to GetIdeInstances.
    /// </summary>
    private static IDevenvGatewayInstance TryFindAliveDevenvWithFile([NotNull] Lifetime lifetime, [NotNull] IDevenvGateway devenvGateway, [NotNull] FileSystemPath filename)
    {
      if (devenvGateway == null)
        throw new ArgumentNullException("devenvGateway");

      try
      {
        IDevenvGatewayInstance devenv = devenvGateway.GetIdeInstances(lifetime).FirstOrDefault(x => x.HasProjectItem(filename.FullPath));
        if (devenv == null)
          return null;

        // Only the first matching instance is considered. If it is not alive, the result is null
        // even when another instance also has the file.
        if (!devenv.IsAlive)
          return null;
        
        return devenv;
      }
      catch (COMException) //in case no devenv available 
      {
        // A COM failure while listing or querying instances counts as no instance found.
        return null;
      }
    }
  }
}
