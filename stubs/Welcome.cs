// Stand-in for the profiler's welcome screen (JetBrains.Profiler.History, .History.Impl, .HistoryUI, .HistoryUI.ViewModel: the history of
// snapshots and configurations, tutorials, the view model, and the WPF welcome control, compile-only: WPF does not load
// under Mono) and the platform's themed icons (JetBrains.UI.Icons: an icon's bitmap here is a blank placeholder).
using System.Collections.Generic;
using System.Drawing;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.Host.Configuration;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.UI.Icons;
using JetBrains.Util;

namespace JetBrains.Profiler.History
{
  /// <summary>The snapshots opened and the configurations profiled, newest first.</summary>
  public interface IHistoryManager
  {
    IList<FileSystemPath> Snapshots { get; }
    IList<ProfileConfiguration> Configurations { get; }
  }

  [ShellComponent]
  public class HistoryManager : IHistoryManager
  {
    public HistoryManager() { Snapshots = new List<FileSystemPath>(); Configurations = new List<ProfileConfiguration>(); }
    public IList<FileSystemPath> Snapshots { get; private set; }
    public IList<ProfileConfiguration> Configurations { get; private set; }
  }

  /// <summary>The demo profile the welcome screen offers, with its title.</summary>
  public interface IDemoConfiguration
  {
    ProfileConfiguration Configuration { get; }
    string Title { get; }
  }
}

namespace JetBrains.Profiler.History.Impl
{
  public class DemoConfiguration : IDemoConfiguration
  {
    public ProfileConfiguration Configuration { get; set; }
    public string Title { get; set; }
  }
}

namespace JetBrains.Profiler.HistoryUI
{
  /// <summary>The welcome screen's WPF control; its data context is the <see cref="WelcomeScreenVM"/>.</summary>
  public class WelcomeScreenControl : System.Windows.Controls.UserControl { }
}

namespace JetBrains.Profiler.HistoryUI.ViewModel
{
  /// <summary>A tutorial the welcome screen offers: its title and picture.</summary>
  public interface ITutorial
  {
    string Text { get; }
    Image Image { get; }
  }

  public sealed class Tutorial : ITutorial
  {
    public Tutorial(string text, Image image) { Text = text; Image = image; }
    public string Text { get; private set; }
    public Image Image { get; private set; }
  }

  /// <summary>What the welcome screen's buttons do.</summary>
  public interface IWelcomeScreenActionsExecutor
  {
    void LaunchNewProfile(ProfileGroup group);
    void EditAndLaunchProfile(ProfileConfiguration configuration);
    void Profile(ProfileConfiguration configuration);
    /// <summary>Opens the snapshot (the configuration it was taken with, where known), or asks for one where the path is null.</summary>
    void Open(FileSystemPath path, ProfileConfiguration configuration);
  }

  /// <summary>The welcome screen's heading: logo, title and subtitle.</summary>
  public sealed class WelcomeData
  {
    public WelcomeData(IconId logo, string title, string subtitle) { Logo = logo; Title = title; Subtitle = subtitle; }
    public IconId Logo { get; private set; }
    public string Title { get; private set; }
    public string Subtitle { get; private set; }
  }

  /// <summary>The welcome screen's content: the heading, the latest snapshots and configurations of the history, the
  /// tutorials and the demo profile; its commands go to the executor.</summary>
  public class WelcomeScreenVM
  {
    public WelcomeScreenVM(Lifetime lifetime, History.IHistoryManager history, IWelcomeScreenActionsExecutor executor, ITutorialManager tutorials,
                           ProfileConfiguration demo, WelcomeData data, int maxConfigurations, int maxSnapshots)
    {
      Executor = executor;
      Data = data;
      Demo = demo;
      Snapshots = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(history.Snapshots, maxSnapshots));
      Configurations = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(history.Configurations, maxConfigurations));
      Tutorials = tutorials;
    }

    public IWelcomeScreenActionsExecutor Executor { get; private set; }
    public WelcomeData Data { get; private set; }
    public ProfileConfiguration Demo { get; private set; }
    public IList<FileSystemPath> Snapshots { get; private set; }
    public IList<ProfileConfiguration> Configurations { get; private set; }
    public ITutorialManager Tutorials { get; private set; }
  }

  /// <summary>The tutorials, and running the one the user picks.</summary>
  public interface ITutorialManager
  {
    IEnumerable<ITutorial> Tutorials { get; }
    void RunTutorial(ITutorial tutorial);
  }
}

namespace JetBrains.UI.Icons.CompiledIcons
{
  /// <summary>An icon of a compiled icon pack, named by the pack, its index there and its name.</summary>
  public sealed class CompiledIconId : IconId
  {
    public CompiledIconId(string pack, int index, string name) { Pack = pack; Index = index; Name = name; }
    public string Pack { get; private set; }
    public int Index { get; private set; }
    public string Name { get; private set; }
  }

  [System.AttributeUsage(System.AttributeTargets.Class)]
  public sealed class CompiledIconClassAttribute : System.Attribute
  {
    public CompiledIconClassAttribute(string pack, int index, string name) { }
  }

  public abstract class CompiledIconClass { }
}

namespace JetBrains.UI.Icons
{
  public interface IThemedIconManager
  {
    ThemedIconManager.IconCollection Icons { get; }
  }

  /// <summary>Gives the icons in the current theme; their images are blank placeholders.</summary>
  [ShellComponent]
  public class ThemedIconManager : IThemedIconManager
  {
    public ThemedIconManager() { Icons = new IconCollection(); }

    public IconCollection Icons { get; private set; }

    public sealed class IconCollection
    {
      private readonly Dictionary<IconId, ThemedIcon> myIcons = new Dictionary<IconId, ThemedIcon>();

      public ThemedIcon this[IconId id]
      {
        get
        {
          ThemedIcon icon;
          if (!myIcons.TryGetValue(id, out icon)) myIcons[id] = icon = new ThemedIcon(id);
          return icon;
        }
      }
    }

    public sealed class ThemedIcon
    {
      public ThemedIcon(IconId id) { Id = id; }
      public IconId Id { get; private set; }
      /// <summary>The icon drawn at 96 dpi: a blank 16 by 16 bitmap.</summary>
      public Bitmap CurrentGdipBitmap96 { get { return new Bitmap(16, 16); } }
    }
  }
}
