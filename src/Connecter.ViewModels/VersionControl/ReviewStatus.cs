/*
 * Review states: None, Downloading, Available, Checking and Failed.
 */
namespace Connecter.ViewModels.VersionControl
{
  enum ReviewStatus
  {
    None,
    Downloading,
    Available,
    Checking,
    Failed,
  }
}
