/*
 * Contract for locating Revit installations asynchronously.
 */
namespace Connecter.Components.Integration.Revit
{
  using System.Collections.Generic;
  using System.Threading.Tasks;

  internal interface IRevitLocator
  {
    Task<IEnumerable<RevitInstallationInfo>> LocateAsync();
  }
}
