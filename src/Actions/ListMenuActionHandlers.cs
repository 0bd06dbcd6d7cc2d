using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.CommonControls.Validation;
using JetBrains.dotTrace.LaunchingServices;
using JetBrains.dotTrace.ShellBase;
using JetBrains.dotTrace.SnapShotApi;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.dotTrace.SnapShotViews.Model;
using JetBrains.dotTrace.SnapShotViews.Model.PresentationManager;
using JetBrains.dotTrace.SnapShotViews.Performance;
using JetBrains.dotTrace.SnapShotViews.Performance.Folding;
using JetBrains.dotTrace.SnapShotViews.Performance.PlainView;
using JetBrains.dotTrace.SnapShotViews.Performance.QuickInfo;
using JetBrains.dotTrace.TreeModelApi;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.ExternalLauncher;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Host.Configuration;
using JetBrains.Profiler.Host.Configuration.Options;
using JetBrains.Profiler.Snapshot.Interface.Section.Environment;
using JetBrains.UI.Application;
using JetBrains.UI.CommonDialogs;
using System;
using System.Windows.Forms;

namespace JetBrains.dotTrace.Actions
{
  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListMenuActionHandler : OpenActions.ViewSensitiveActionBase
  {
    public override bool Update(IDataContext context, ActionPresentation presentation,
                                DelegateUpdate nextUpdate)
    {
      var lastView = context.GetData(PerformanceDataConstants.SnapshotView);
      return lastView != null && !IsCurrentViewDiffersFrom(context, typeof(PlainView));
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute)
    {
    }
  }

  // don't make them internal even if they are just handlers
  public abstract class GroupListByPredicate : IActionHandler
  {
    private readonly Predicate<PlainView> pp;
    private readonly System.Action<PlainView> aa;

    protected GroupListByPredicate(Predicate<PlainView> p, System.Action<PlainView> a)
    {
      pp = p;
      aa = a;
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var lastView = context.GetData(PerformanceDataConstants.SnapshotView) as PlainView;
      bool result = lastView != null;
      if (result)
      {
        ((CheckedActionPresentation)presentation).Checked = pp(lastView);
      }
      return result;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var lastView = context.GetData(PerformanceDataConstants.SnapshotView) as PlainView;
      if (lastView != null)
      {
        aa(lastView);
      }
    }
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListByClassActionHandler : GroupListByPredicate
  {
    public GroupListByClassActionHandler():base(view => view.IsGrouppedByClass, view => view.Groupper.GroupByClass()){}
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListByNamespaceActionHandler : GroupListByPredicate
  {
    public GroupListByNamespaceActionHandler():base(view => view.IsGrouppedByNamespace, view => view.Groupper.GroupByNamespace()){}
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class GroupListByAssemblyActionHandler : GroupListByPredicate
  {
    public GroupListByAssemblyActionHandler():base(view => view.IsGrouppedByAssembly, view => view.Groupper.GroupByAssembly()){}
  }

  [ActionHandler]
  // ReSharper disable once UnusedMember.Global
  public class UngroupListActionHandler : GroupListByPredicate
  {
    public UngroupListActionHandler():base(view => !view.IsGrouppedByClass && !view.IsGrouppedByNamespace && !view.IsGrouppedByAssembly, view => view.Groupper.ClearGrouping()){}
  }

  [ShellComponent]
  // ReSharper disable once UnusedMember.Global
  public class PromptWinFormHelper
  {
    private readonly IMainWindow _mainWindow;
    private readonly IWindowsHookManager _hookMgr;
    private readonly IUIApplication _uiApp;
    private readonly FormValidators _validators;

    public PromptWinFormHelper([NotNull] IMainWindow mainWindow,
                               [NotNull] IWindowsHookManager hookMgr,
                               [NotNull] IUIApplication uiApp,
                               [NotNull] FormValidators validators)
    {
      if (mainWindow == null) throw new ArgumentNullException(nameof(mainWindow));
      if (hookMgr == null) throw new ArgumentNullException(nameof(hookMgr));
      if (uiApp == null) throw new ArgumentNullException(nameof(uiApp));
      if (validators == null) throw new ArgumentNullException(nameof(validators));

      _mainWindow = mainWindow;
      _hookMgr = hookMgr;
      _uiApp = uiApp;
      _validators = validators;
    }

    public PromptWinForm GetForm([NotNull] string title, [NotNull] string label, [NotNull] string defaultValue, [CanBeNull] Func<string, string> validator)
    {
      return new PromptWinForm(_mainWindow, title, label, defaultValue, validator, _hookMgr, _validators, _uiApp);
    }
  }
}
