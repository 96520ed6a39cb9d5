/*
 * Outcome of a browser dialog, OK or Cancel; OK is zero.
 */
namespace Connecter.Services
{
	public enum BrowserDialogResult
    {
        OK,
        Cancel
    }
}
