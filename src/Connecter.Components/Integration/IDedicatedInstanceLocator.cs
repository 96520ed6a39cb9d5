/*
 * Contract for finding application installations for dedicated instances, with a synchronous flag
 * that reports whether any are available.
 */
namespace Connecter.Components.Integration
{
  using System.Collections.Generic;
  using System.Threading.Tasks;

  internal interface IDedicatedInstanceLocator
  {
    bool HasAvailableInstallations { get; }

    Task<IEnumerable<AppInstallationInfo>> LocateAsync();
  }
}
