/*
 * External file state compared with its asset: Unknown, InSyncWithAsset or Modified.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
  internal enum ExternalFileState
  {
    Unknown,
    InSyncWithAsset,
    Modified,
  }
}
