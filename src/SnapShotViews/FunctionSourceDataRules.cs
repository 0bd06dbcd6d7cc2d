/*
 * Registers one lookup under two data constants, for the component's lifetime, so both are
 * answered the same way. The lookup takes the focused view node's function id and looks it up in
 * the snapshot found in the same context.
 */
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotApi.Providers;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.SourceView.SourceServices.Interface;
using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotViews
{
  /// <summary>Answers the data context with the source file and line of the focused call's function, where the snapshot has them.</summary>
  [ShellComponent]
  public class FunctionSourceDataRules
  {
    public FunctionSourceDataRules(Lifetime lifetime, DataContexts dataContexts)
    {
      dataContexts.RegisterDataRule(lifetime, "FunctionFilenameProvider", Model.DataConstants.FunctionFilenameProvider, FocusedSource);
      dataContexts.RegisterDataRule(lifetime, "SourceFile", SourceDataConstants.SourceFile, FocusedSource);
    }

    private static object FocusedSource(IDataContext context)
    {
      var node = context.GetData(UIModelDataConstants.FocusedNodeProvider);
      var snapshot = context.GetData(SnapShotApi.Performance.DataConstants.Snapshot);
      // This is null when the context lacks the focused node or the snapshot, or when the snapshot
      // knows no function for the id.
      var function = node == null || snapshot == null ? null : snapshot.GetFunction(node.Data.Data.FunctionId);
      // A function without a source file gives null, so neither constant is answered for it.
      return function == null || function.SourceFile == null ? null : new FunctionSource(function);
    }

    private sealed class FunctionSource : IFunctionFilenameProvider
    {
      /// <summary>
      /// The file and line are copied once, when the lookup answers.
      /// </summary>
      public FunctionSource(FunctionInfo function) { Filename = function.SourceFile; Line = function.Line; }
      public FileSystemPath Filename { get; private set; }
      public int Line { get; private set; }
    }
  }
}
