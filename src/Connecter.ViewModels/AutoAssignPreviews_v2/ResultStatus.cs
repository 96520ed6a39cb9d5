/*
 * Two-value outcome for a result: OK or Failed.
 */
namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
  internal enum ResultStatus
  {
    OK,
    Failed,
  }
}
