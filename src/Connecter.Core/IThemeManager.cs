/*
 * Exposes the current and available themes and three SetTheme overloads, which take a Theme
 * object, a theme name, or a name plus a color scheme.
 */
using System.Collections.Generic;

namespace Connecter
{
    public interface IThemeManager
    {
        Theme CurrentTheme { get; }
        IEnumerable<Theme> AvailableThemes { get; }
        void SetTheme(Theme theme);
        void SetTheme(string themeName);
        void SetTheme(string themeName, string colorScheme);
    }
}
