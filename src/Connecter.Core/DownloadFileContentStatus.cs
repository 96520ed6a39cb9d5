/*
 * Outcome of downloading file content: success, or the content was not found.
 */
namespace Connecter
{
    public enum DownloadFileContentStatus
    {
        Successful,
        ContentNotFound
    }
}
