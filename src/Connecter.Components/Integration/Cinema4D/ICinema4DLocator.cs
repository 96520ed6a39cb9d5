/*
 * Contract for finding Cinema 4D installations asynchronously and returning them as installation
 * info.
 */
namespace Connecter.Components.Integration.Cinema4D
{
  using System.Collections.Generic;
  using System.Threading.Tasks;

  using Connecter.IO;

  internal interface ICinema4DLocator
  {
    Task<IEnumerable<Cinema4DInstallationInfo>> LocateAsync();
  }
}
