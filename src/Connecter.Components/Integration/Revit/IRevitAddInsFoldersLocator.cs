/*
 * Finds all Revit add-in folders, or the user add-ins folder for a named version.
 */
namespace Connecter.Components.Integration.Revit
{
  using System.Collections.Generic;

  using Connecter.IO;

  internal interface IRevitAddInsFoldersLocator
  {
    IEnumerable<RevitAddInsFolderData> LocateAllAddInFolders();

    DirectoryPath LocateUserAddInsFolderForVersion(string versionName);
  }
}
