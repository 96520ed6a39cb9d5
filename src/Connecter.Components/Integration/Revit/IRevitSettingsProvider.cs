/*
 * Revit settings that extend the dedicated executable path setting. They add a writable version, a
 * read-only component root directory, and a list of add-in installations that entries can be added
 * to or removed from.
 */
namespace Connecter.Components.Integration.Revit
{
  using System.Collections.Generic;

  using Connecter;
  using Connecter.IO;

  internal interface IRevitSettingsProvider : IDedicatedInstanceSettingsProvider
  {
    VersionInfo Version { get; set; }

    DirectoryPath ComponentRootDirectory { get; }

    IEnumerable<RevitAddInInstallationInfo> Installations { get; }

    void AddInstallation(RevitAddInInstallationInfo installationInfo);

    void RemoveInstallation(RevitAddInInstallationInfo installationInfo);
  }
}
