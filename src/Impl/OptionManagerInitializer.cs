/*
 * A shell component whose Init makes the options manager select the page with id "DotTrace.View".
 * Dispose has nothing to release.
 */
using JetBrains.Application;
using JetBrains.UI.Options;

namespace JetBrains.dotTrace.Impl
{
  [ShellComponentInterface, ShellComponentImplementation]
  internal class OptionManagerInitializer : IShellComponent
  {
    public void Dispose() { }

    public void Init()
    {
      var optionsManager = Shell.Instance.GetComponent<OptionsManager>();
      optionsManager.SelectedPageId = "DotTrace.View";
    }
  }
}
