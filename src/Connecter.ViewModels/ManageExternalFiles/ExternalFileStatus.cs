/*
 * External file status values: Unknown, Missing, Found and OK.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
  internal enum ExternalFileStatus
  {
    Unknown,
    Missing,
    Found,
    OK,
  }
}
