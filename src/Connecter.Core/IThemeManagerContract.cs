/*
 * Gives the IThemeManager members declared here empty bodies: both properties return null and each
 * SetTheme overload does nothing.
 */
using System.Collections.Generic;

namespace Connecter
{
    internal abstract class IThemeManagerContract : IThemeManager
    {
        public Theme CurrentTheme { get { return null; } }
        public IEnumerable<Theme> AvailableThemes { get { return null; } }
        public void SetTheme(Theme theme) { }
        public void SetTheme(string themeName) { }
        public void SetTheme(string themeName, string colorScheme) { }
    } 
}
