/*
 * Supplies a default tag icon, custom icon data, and icon lookup by text ID.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Connecter
{
    public interface IIconsProvider
    {
        Geometry DefaultTagIcon { get; }
        IEnumerable<IconData> CustomIcons { get; }
        Geometry TryGetIconByID(string iconID);
    }
}
