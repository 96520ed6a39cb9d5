/*
 * Reads clipboard text, checks for a file list, and copies a string.
 */
namespace Connecter
{
    public interface IClipboardService : IDispatcherObject<IClipboardService>
    {
        string GetText();

        bool ContainsFilesDropList();

        bool CopyStringToClipboard(string value);
    }
}
