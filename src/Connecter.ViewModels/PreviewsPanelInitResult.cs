/*
 * Outcome of initializing a previews panel: Keep or Discard.
 */
namespace Connecter.ViewModels
{
  internal enum PreviewsPanelInitResult
  {
    Keep,
    Discard,
  }
}
