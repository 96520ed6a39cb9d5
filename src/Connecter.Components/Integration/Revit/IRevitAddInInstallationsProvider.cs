/*
 * Tracks Revit add-in installations. It checks whether any exist, synchronously or asynchronously,
 * lists them, adds or updates one, and asks whether one exists in a given add-ins directory.
 */
namespace Connecter.Components.Integration.Revit
{
  using System.Collections.Generic;
  using System.Threading.Tasks;

  using Connecter.IO;

  internal interface IRevitAddInInstallationsProvider
  {
    bool HasInstallations { get; }

    Task<bool> HasInstallationsAsync();

    Task<IEnumerable<RevitAddInInstallationInfo>> GetInstallationsAsync();

    void AddOrUpdateInstallation(RevitAddInInstallationInfo installationInfo);

    Task<bool> HasInstallationWithAsync(DirectoryPath revitAddInsDirectoryPath);
  }
}
