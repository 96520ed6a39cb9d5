/*
 * Outcome of an action: it either completed successfully or was canceled.
 */
namespace Connecter.Teamwork.Tools.RestorePreviewsTool
{
    internal enum ActionResult
    {
        Success,
        Canceled,
    }
}
