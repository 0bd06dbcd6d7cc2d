using JetBrains.Application.Environment;
using JetBrains.Application.License2;

namespace JetBrains.DotTrace.DataStructures
{
  /// <summary>The licence every product of the viewer family is checked for; a product names its signatures and use.</summary>
  public abstract class DotTraceLicensedEntity : LicensedEntity
  {
    protected DotTraceLicensedEntity(ApplicationPackages apppkgs)
    {
    }
  }
}
