/*
 * Looks up an icon geometry or a color by text ID; the color result is nullable.
 */
using Connecter.IO;
using System.Windows;
using System.Windows.Media;

namespace Connecter
{
    public interface IApplicationResourcesProvider
    {
        Geometry TryGetIconByID(string iconID);
        Color? TryGetColorByID(string colorID);
    }
}
