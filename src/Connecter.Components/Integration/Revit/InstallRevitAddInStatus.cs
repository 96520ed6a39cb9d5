/*
 * Outcomes of installing a Revit add-in; Success is the zero default.
 */
namespace Connecter.Components.Integration.Revit
{
  internal enum InstallRevitAddInStatus
  {
    Success,
    PackageIsNotValid,
    AddInAlreadyInstalled,
    AddInFilesAreInUse
  }
}
