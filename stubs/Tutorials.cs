// Stand-in for the profiler's welcome-screen view model contracts (JetBrains.Profiler.HistoryUI.ViewModel: tutorials)
// and the platform's themed icon manager (JetBrains.UI.Icons): an icon's bitmap here is a blank placeholder of its size.
using System.Collections.Generic;
using System.Drawing;
using JetBrains.Application;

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

  /// <summary>The tutorials, and running the one the user picks.</summary>
  public interface ITutorialManager
  {
    IEnumerable<ITutorial> Tutorials { get; }
    void RunTutorial(ITutorial tutorial);
  }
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
