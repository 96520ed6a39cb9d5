/*
 * Result codes for getting a preview from the OS.
 */
namespace Connecter.Model
{
    public enum GetPreviewFromOSStatus
    {
        Successful,
        FileNotReadable,
        PreviewNotAvailable
    }
}
