/*
 * Outcome codes for adding a version; Successful is 0, so an unset value reads as success.
 */
namespace Connecter.Model.Items
{
  public enum AddNewVersionStatus
  {
    Successful = 0,
    Cancelled,
    FailedWithUnexpectedError,
    ItemIsMissingInFS,
    VariantContentIsMissingInStorage,
    FileContentSameAsLastVersion,
    VariantContentSameAsLastVersion
  }
}
