/*
 * Directory states, from Unknown through Present, NotAccessible, Stripped and Missing.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
  internal enum ExternalFileDirectoryStatus
  {
    Unknown,
    Present,
    NotAccessible,
    Stripped,
    Missing,
  }
}
