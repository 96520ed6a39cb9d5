/*
 * Says whether a Revit add-ins folder is a per-user folder or a per-machine folder.
 */
namespace Connecter.Components.Integration.Revit
{
  internal enum RevitAddInFolderType
  {
    UserAddIns,
    MachineAddIns
  }
}
