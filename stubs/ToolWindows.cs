// Stand-in for the platform's tool-window management (JetBrains.Application.UI.ToolWindowManagement): tool-window descriptors
// (shell components, named by their attribute), the manager that keeps each descriptor's window and shows it in a
// top-level frame made by the program's frame factory, the frame base, and the action that shows a descriptor's window.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using Revised = JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public enum ToolWindowVisibilityPersistenceScope { Global, ActiveSolutionConfiguration }
  public enum ToolWindowType { Usual, Tool }
  public enum ToolWindowInitialDocking { Floating, Left }

  /// <summary>Makes a descriptor class a shell component, with the title of its window. The other properties describe where an
  /// IDE docks and keeps it; here every tool window is a window of its own.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ToolWindowDescriptorAttribute : ShellComponentAttribute
  {
    public string Text { get; set; }
    public string ProductNeutralId { get; set; }
    public ToolWindowVisibilityPersistenceScope VisibilityPersistenceScope { get; set; }
    public ToolWindowType Type { get; set; }
    public Type Icon { get; set; }
    public ToolWindowInitialDocking InitialDocking { get; set; }
  }

  /// <summary>A kind of tool window: its title and the size its frame starts with (0 for the frame's own choice).</summary>
  public abstract class ToolWindowDescriptor
  {
    protected ToolWindowDescriptor()
    {
      var attribute = GetType().GetCustomAttribute<ToolWindowDescriptorAttribute>();
      Text = attribute != null && attribute.Text != null ? attribute.Text : GetType().Name;
    }

    protected ToolWindowDescriptor(IApplicationHost host, Application.BuildScript.Application.IWindowBranding branding) : this() { }

    public string Text { get; private set; }
    public int InitialWidth { get; protected set; }
    public int InitialHeight { get; protected set; }
  }

  /// <summary>Makes the top-level frames tool windows show in.</summary>
  public abstract class TopLevelToolWindowFrameFactory
  {
    protected TopLevelToolWindowFrameFactory(Lifetime lifetime) { }

    public abstract TopLevelToolWindowFrameBase CreateTopLevelFrame(Lifetime lifetime, ToolWindowDescriptor toolWindowDescriptor);

    /// <summary>Whether a window of the descriptor gets its frame as soon as it is registered, rather than when first shown.</summary>
    public abstract bool IsFrameRequired(ToolWindowDescriptor toolWindowDescriptor);
  }

  /// <summary>A top-level frame: it shows the current control under the title, and reports whether it is visible and active.</summary>
  public abstract class TopLevelToolWindowFrameBase
  {
    protected readonly IProperty<Control> myCurrentControl = new Property<Control>("CurrentControl");
    protected readonly IProperty<string> myTitle = new Property<string>("Title");

    protected TopLevelToolWindowFrameBase(Lifetime lifetime, IShellLocks locks)
    {
      Visible = new Property<bool>("Visible");
      Active = new Property<bool>("Active");
    }

    public IProperty<Control> CurrentControl { get { return myCurrentControl; } }
    public IProperty<string> Title { get { return myTitle; } }
    public IProperty<bool> Visible { get; private set; }
    public IProperty<bool> Active { get; private set; }

    public abstract void Show(bool activate = true);
    public abstract void Close();

    public virtual void DumpState(IndentedTextWriter tw)
    {
      tw.WriteLine("ToolWindowFrame::Title: {0}", myTitle.Value);
    }
  }

  /// <summary>A registered tool window: its frame is made when it is first shown (or at once where the factory requires it),
  /// and holds the window's control, made for the frame's lifetime. While the window shows, it follows the data context
  /// of the focused control, every quarter of a second.</summary>
  public sealed class ToolWindowInstance
  {
    private readonly Lifetime myLifetime;
    private readonly TopLevelToolWindowFrameFactory myFactory;
    private readonly Func<Lifetime, Control> myCreateContent;
    private readonly Action<IDataContext> myFollow;
    private readonly DataContexts myDataContexts;

    internal ToolWindowInstance(Lifetime lifetime, TopLevelToolWindowFrameFactory factory, ToolWindowDescriptor descriptor,
                                Func<Lifetime, Control> createContent, Action<IDataContext> follow, DataContexts dataContexts)
    {
      myLifetime = lifetime;
      myFactory = factory;
      Descriptor = descriptor;
      myCreateContent = createContent;
      myFollow = follow;
      myDataContexts = dataContexts;
      if (factory.IsFrameRequired(descriptor)) EnsureFrame();
    }

    public ToolWindowDescriptor Descriptor { get; private set; }
    public TopLevelToolWindowFrameBase Frame { get; private set; }
    public bool Visible { get { return Frame != null && Frame.Visible.Value; } }

    public void Show()
    {
      EnsureFrame().Show();
      Follow();
    }

    /// <summary>Brings the window's control up to date with the data context of the focused control.</summary>
    public void Follow()
    {
      if (myFollow != null && Visible) Lifetimes.Using(lifetime => myFollow(myDataContexts.CreateOnActiveControl(lifetime)));
    }

    public void Close()
    {
      if (Frame != null) Frame.Close();
    }

    private TopLevelToolWindowFrameBase EnsureFrame()
    {
      if (Frame != null) return Frame;
      Frame = myFactory.CreateTopLevelFrame(myLifetime, Descriptor);
      Frame.Title.Value = Descriptor.Text;
      Frame.CurrentControl.Value = myCreateContent(myLifetime);
      var timer = new Timer {Interval = 250};
      timer.Tick += (sender, args) => Follow();
      timer.Start();
      myLifetime.AddDispose(timer);
      return Frame;
    }
  }

  /// <summary>The tool windows, one a descriptor, each registered for a lifetime with the control it shows.</summary>
  [ShellComponent]
  public class ToolWindowManager
  {
    private readonly TopLevelToolWindowFrameFactory myFactory;
    private readonly DataContexts myDataContexts;
    private readonly Dictionary<ToolWindowDescriptor, ToolWindowInstance> myInstances = new Dictionary<ToolWindowDescriptor, ToolWindowInstance>();

    public ToolWindowManager(Lifetime lifetime, TopLevelToolWindowFrameFactory factory, DataContexts dataContexts)
    {
      myFactory = factory;
      myDataContexts = dataContexts;
    }

    /// <summary>Registers the descriptor's window, showing the control <paramref name="createContent"/> makes, which
    /// <paramref name="follow"/> keeps up to date with the data context of the focused control.</summary>
    public ToolWindowInstance Register(Lifetime lifetime, ToolWindowDescriptor descriptor, Func<Lifetime, Control> createContent, Action<IDataContext> follow = null)
    {
      var instance = new ToolWindowInstance(lifetime, myFactory, descriptor, createContent, follow, myDataContexts);
      myInstances[descriptor] = instance;
      lifetime.AddAction(() => { instance.Close(); myInstances.Remove(descriptor); });
      return instance;
    }

    public ToolWindowInstance TryGetInstance(ToolWindowDescriptor descriptor)
    {
      ToolWindowInstance instance;
      return myInstances.TryGetValue(descriptor, out instance) ? instance : null;
    }
  }

  /// <summary>Shows and activates the window of the descriptor; enabled while one is registered.</summary>
  public abstract class ActivateToolWindowActionHandler<TDescriptor> : Revised.IExecutableAction where TDescriptor : ToolWindowDescriptor
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, JetBrains.Application.UI.Actions.DelegateUpdate nextUpdate)
    {
      return Instance(context) != null;
    }

    public void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      Instance(context).Show();
    }

    private static ToolWindowInstance Instance(IDataContext context)
    {
      var descriptor = context.TryGetComponent<TDescriptor>();
      var manager = context.TryGetComponent<ToolWindowManager>();
      return descriptor == null || manager == null ? null : manager.TryGetInstance(descriptor);
    }
  }
}

namespace JetBrains.DataFlow
{
  public static class PropertyChangedEventArgsEx
  {
    public static T GetNewOrNull<T>(this PropertyChangedEventArgs<T> args) where T : class { return args.New; }
  }
}
