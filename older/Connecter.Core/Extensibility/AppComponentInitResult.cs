/*
 * Returned by IApplicationComponent.Initialize, with two outcomes: Keep or Discard.
 */
namespace Connecter.Extensibility
{
    public enum AppComponentInitResult
    {
        Keep,
        Discard
    }
}
