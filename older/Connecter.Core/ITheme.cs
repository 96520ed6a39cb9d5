/*
 * Describes a theme as a name plus an optional color scheme. IThemeManagerContract implements
 * IThemeManager with null results and empty SetTheme bodies, so it lists the members the interface
 * requires.
 */
using System.Collections.Generic;

namespace Connecter
{
    public class Theme
    {
        public string Name { get; private set; }
        public string ColorScheme { get; private set; }

        /// <summary>
        /// A theme given without a color scheme gets an empty string, not null.
        /// </summary>
        public Theme(string name)
            : this(name, string.Empty)
        {
        }

        public Theme(string name, string colorScheme)
        {
            Name = name;
            ColorScheme = colorScheme;
        }
    }

    internal abstract class IThemeManagerContract : IThemeManager
    {
        public Theme CurrentTheme
        {
            get { return null; }
        }

        public IEnumerable<Theme> AvailableThemes
        {
            get { return null; }
        }

        public void SetTheme(Theme theme) { }
        public void SetTheme(string themeName) { }
        public void SetTheme(string themeName, string colorScheme) { }
    }
}
