/*
 * Outcomes of adding a version preview, with explicit values 0 to 4.
 */
namespace Connecter.ViewModels.VersionControl
{
  enum AddVersionPreviewStatus
  {
    Valid = 0,
    AlreadyContained = 1,
    NotSupported = 2,
    FileTooLarge = 3,
    MaxPreviewsCountReached = 4
  }
}
