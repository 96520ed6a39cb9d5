/*
 * Exposes a WPF bitmap image.
 */
using System.Windows.Media.Imaging;

namespace Connecter
{
    public interface IContainImage
    {
        BitmapSource Image { get; }
    }
}
