/*
 * Makes the build artifact that packages the standalone dotTrace Performance Viewer launcher. The
 * DotTraceShellLauncher build step finds the subplatform named by DotTraceViewSubplatform.Name
 * among the assemblies on sources. It loads the app icon, two splash images and a document icon
 * from a sibling Clipart folder, and passes them to CreateHostArtifact. CreateHostArtifact fills
 * in the launcher's zone, product naming, version strings and the .dtp file association.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.BuildScript.Install;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Standalone.TabWell.BuildScript.Compile;
using JetBrains.Build;
using JetBrains.DotTrace.DataStructures.BuildScript;
using JetBrains.Util;
using JetBrains.Util.dataStructures;
using JetBrains.Util.dataStructures.BitSets;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.BuildScript
{
  /// <summary>
  /// Holds only static build logic, so the build system reaches it through the BuildStep attribute
  /// and not through an instance.
  /// </summary>
  public static class DotTraceViewHostInstaller
  {
    /// <summary>
    /// Runs as an iterator, so the subplatform lookup, the directory check and the file reads run
    /// only when the result is enumerated, and that is also when the exception is thrown.
    /// </summary>
    [BuildStep]
    public static IEnumerable<StandaloneLauncherHostInPackageArtifact> DotTraceShellLauncher(AllAssembliesOnSources allAssembliesOnSources)
    {
      // SingleOrDefault yields null when no subplatform has this name, and throws if more than one
      // does.
      var subplatform = allAssembliesOnSources.Subplatforms.Where(s => s.Name == DotTraceViewSubplatform.Name).SingleOrDefault();
      // When the viewer subplatform is not part of the build, the step yields nothing and produces
      // no launcher artifact.
      if (subplatform == null)
        yield break;

      // The ".." steps out of the subplatform's own folder, so "dotTrace/Standalone" resolves to
      // "dotTrace/Clipart" under the product home.
      var clipartPath = allAssembliesOnSources.ProductHomeDir / subplatform.Name.RelativePath / ".." / "Clipart";
      if (!clipartPath.ExistsDirectory)
        throw new InvalidOperationException($"The clipart directory does not exist at the expected path {clipartPath}. This subplatform isn't capable of building without presence of some more source code around it.");
      // The icon file is read whole into a byte array, which becomes the application icon.
      var icon = new ByteArrayIcon(FileSystemPathOpenEx.ReadAllBytes(clipartPath / "DotTraceView.ico"));

      // Each splash image is opened as a stream and given to a ChunkedMemoryStream, which the
      // artifact holds.
      var splash = FileSystemPathOpenEx.ReadStream(clipartPath / "dotTraceViewerAbout.png", sin => new ChunkedMemoryStream(sin));
      var splashHighDpi = FileSystemPathOpenEx.ReadStream(clipartPath / "dotTraceViewerAboutHighDpi.png", sin => new ChunkedMemoryStream(sin));
      var iconDocument = new ByteArrayIcon(FileSystemPathOpenEx.ReadAllBytes(clipartPath / "TimelineDocumentIcon.ico"));

      yield return CreateHostArtifact(icon, splash, splashHighDpi, iconDocument);
    }


    /// <summary>
    /// Is public, so the same artifact can be built from images that come from somewhere other than
    /// the Clipart folder.
    /// </summary>
    public static StandaloneLauncherHostInPackageArtifact CreateHostArtifact(
      ByteArrayIcon iconApp, ChunkedMemoryStream splash, ChunkedMemoryStream splashHighDpi, ByteArrayIcon iconDocument)
    {
      // The arguments are positional, so their order must follow the artifact constructor. The
      // document icon array and the single .dtp association describe the snapshot files the viewer
      // opens.
      return new StandaloneLauncherHostInPackageArtifact(
        DotTraceViewSubplatform.Name,
        ZonePart.FromType<IDotTraceEnvironmentZone>(),
        LauncherSubsystem.Null,
        new ProductNameAndVersionArtifact(
          "ExampleVendor",
          "ExampleVendor Ltd.",
          "dotTraceView",
          "dotTrace Performance Viewer",
          JetBrains.DotTrace.DataStructures.BuildScript.ConstantsDotTrace.Version),
        iconApp,
        LauncherTabWellCompileTimeConstants.MainMethod,
        false,
        splash,
        splashHighDpi,
        GlobalDefines.FullMarketingVersionString,
        new[] { iconDocument, },
        new[]
        {
          new FileAssociationEntry(
            ".dtp",
            "dotTrace Performance Profiling Snapshot",
            1),
        });
    }
  }
}
