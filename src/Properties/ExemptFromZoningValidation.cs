/*
 * Supplies a build step that reports the assembly holding this class as having invalid package
 * zoning, checked against all the assemblies passed in.
 */
namespace JetBrains.dotTrace.Properties
{
  public class ExemptFromZoningValidation
  {
    [JetBrains.Build.BuildStep]
    public static JetBrains.Application.Build.Validation.ZonesValidationResult.PackageZoningInvalid MyZoningIsInvalid(JetBrains.Application.BuildScript.Solution.AllAssembliesOnEverything allAssemblies)
    {
      return JetBrains.Application.Build.Validation.ZonesValidationResult.PackageZoningInvalid.CreateForPackageOfAssembly(typeof (JetBrains.dotTrace.Properties.ExemptFromZoningValidation).Assembly, allAssemblies);
    }
  }
}
