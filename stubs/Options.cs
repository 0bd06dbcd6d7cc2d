// Stand-in for the platform's options (JetBrains.UI.Options, JetBrains.Application.UI.Options, the parts catalogues of
// JetBrains.Application.Parts): option page attributes and the list of pages, the options dialog (a Windows Forms window
// listing the pages by their parents, in their order) and its action, the options pages' base classes (the WPF ones
// compile but are not built here) and the Updates page component.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.Application.Parts;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.UI.Options;

namespace JetBrains.Application.Parts
{
  public interface IPartsCatalogue
  {
    IEnumerable<Type> Types { get; }
  }

  public class PartsCatalogue : IPartsCatalogue
  {
    public PartsCatalogue(IEnumerable<Type> types) { Types = types.ToList(); }
    public IEnumerable<Type> Types { get; private set; }
  }

  public class PartCatalogueType
  {
    private readonly Type myType;
    public PartCatalogueType(Type type) { myType = type; }
    public Type Bind() { return myType; }
    public override string ToString() { return myType.FullName; }
  }

  /// <summary>The parts of a catalogue that carry the attribute.</summary>
  public class CatalogueAttributeFilter<TAttribute> where TAttribute : Attribute
  {
    public IEnumerable<PartCatalogueType> GetParts(IPartsCatalogue catalogue)
    {
      return catalogue.Types.Where(t => t.IsDefined(typeof(TAttribute), false)).Select(t => new PartCatalogueType(t));
    }
  }
}

namespace JetBrains.Extension
{
  public static class TypeEx
  {
    public static T GetCustomAttribute<T>(this Type type, bool inherit) where T : Attribute
    {
      return (T) type.GetCustomAttributes(typeof(T), inherit).FirstOrDefault();
    }
  }
}

namespace JetBrains.UI.Options
{
  [AttributeUsage(AttributeTargets.Class)]
  public class OptionsPageAttribute : Attribute
  {
    public OptionsPageAttribute(string id, string name, Type icon) { Id = id; Name = name; Icon = icon; }
    public string Id { get; private set; }
    public string Name { get; private set; }
    public Type Icon { get; private set; }
    public string ParentId { get; set; }
    public double Sequence { get; set; }
    public string HelpKeyword { get; set; }
  }

  public class OptionsPageEntity
  {
    public OptionsPageEntity(Type type, OptionsPageAttribute attribute) { Type = type; Attribute = attribute; }
    public Type Type { get; private set; }
    public OptionsPageAttribute Attribute { get; private set; }
  }

  public interface IOptionPagesList
  {
    ICollection<OptionsPageEntity> GetOptionPages();
    /// <summary>Pages a component adds by hand, not found in the catalogues.</summary>
    ICollection<OptionsPageEntity> ManuallyAddedPages { get; }
  }

  public abstract class OptionPagesList : IOptionPagesList
  {
    protected readonly List<OptionsPageEntity> myManuallyAddedPages = new List<OptionsPageEntity>();

    protected OptionPagesList(IPartsCatalogueSet catalogueSet, ProductConfigurations productConfigurations, IApplicationDescriptor product) { }

    public abstract ICollection<OptionsPageEntity> GetOptionPages();
    public ICollection<OptionsPageEntity> ManuallyAddedPages { get { return myManuallyAddedPages; } }

    /// <summary>No product configuration leaves a page out here.</summary>
    protected static bool IsPageInConfiguration(OptionsPageAttribute attribute, ProductConfigurations configurations, IApplicationDescriptor product)
    {
      return attribute != null;
    }
  }

  /// <summary>The page the options dialog opens at.</summary>
  [ShellComponent]
  public class OptionsManager
  {
    public string SelectedPageId { get; set; }
  }

  /// <summary>The options dialog: the pages under their parents, in their order; the selected page first selected.</summary>
  public class OptionsDialog : Form
  {
    public OptionsDialog(IEnumerable<OptionsPageEntity> pages, string selectedPageId)
    {
      Text = "Options";
      Size = new System.Drawing.Size(480, 360);
      Pages = new TreeView {Dock = DockStyle.Fill, HideSelection = false};
      var ok = new Button {Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom};
      Controls.Add(Pages);
      Controls.Add(ok);
      AcceptButton = CancelButton = ok;
      myPages = pages.OrderBy(p => p.Attribute.Sequence).ThenBy(p => p.Attribute.Name).ToList();
      var ids = new HashSet<string>(myPages.Select(p => p.Attribute.Id));
      foreach (var page in myPages.Where(p => p.Attribute.ParentId == null || !ids.Contains(p.Attribute.ParentId)))
        AddPage(page, Pages.Nodes, selectedPageId);
      Pages.ExpandAll();
    }

    private readonly List<OptionsPageEntity> myPages;

    public TreeView Pages { get; private set; }

    private void AddPage(OptionsPageEntity page, TreeNodeCollection nodes, string selectedPageId)
    {
      var node = nodes.Add(page.Attribute.Id, page.Attribute.Name);
      if (page.Attribute.Id == selectedPageId) Pages.SelectedNode = node;
      foreach (var child in myPages.Where(p => p != page && p.Attribute.ParentId == page.Attribute.Id))
        AddPage(child, node.Nodes, selectedPageId);
    }
  }
}

namespace JetBrains.Application.UI.Options.Actions
{
  [Application.UI.ActionsRevised.Menu.Action("&Options...")]
  public class ShowOptionsAction : Application.UI.ActionsRevised.Menu.IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) { return true; }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var options = context.GetComponent<OptionsManager>();
      using (var dialog = new OptionsDialog(context.GetComponent<IOptionPagesList>().GetOptionPages(), options.SelectedPageId))
        dialog.ShowDialog(Form.ActiveForm);
    }
  }
}

namespace JetBrains.UI.Options.OptionPages
{
  public class RootOptionsPage { }

  /// <summary>The platform's Environment page (general settings), which the product's page extends.</summary>
  public class EnvironmentPage { }
}

namespace JetBrains.Application.UI.Options.OptionPages
{
  /// <summary>A WPF options page: its control, and OK.</summary>
  public abstract class AOptionsPage
  {
    protected AOptionsPage(Lifetime lifetime, IUIApplication uiApplication, string pageId) { }
    private object myControl; // not of the WPF type, so that the page's class loads where WPF does not
    public System.Windows.UIElement Control { get { return (System.Windows.UIElement) myControl; } set { myControl = value; } }
    public virtual bool OnOk() { return true; }
  }
}

namespace JetBrains.UI.Updates
{
  /// <summary>Adds the Updates page to the options while it is enabled.</summary>
  public class UpdatesPageComponent
  {
    public UpdatesPageComponent(Lifetime lifetime, IOptionPagesList optionPagesList, UpdatesManager updatesManager)
    {
      var page = new OptionsPageEntity(typeof(UpdatesPageComponent), new OptionsPageAttribute("Updates", "Updates", null) {ParentId = "Environment", Sequence = 100});
      IsEnabled = new Property<bool>(lifetime, "IsUpdatesPageEnabled", true);
      optionPagesList.ManuallyAddedPages.Add(page);
      IsEnabled.Change.Advise(lifetime, e => { if (e.New) optionPagesList.ManuallyAddedPages.Add(page); else optionPagesList.ManuallyAddedPages.Remove(page); });
    }

    public IProperty<bool> IsEnabled { get; private set; }
  }
}
