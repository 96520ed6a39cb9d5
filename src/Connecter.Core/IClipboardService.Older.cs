/*
 * Service contract for copying a string to the clipboard, extending IDispatcherObject.
 */
using System.Windows;

namespace Connecter
{
    public interface IClipboardService : IDispatcherObject<IClipboardService>
    {
        void CopyStringToClipboard(string value);
    }
}
