/*
 * Names a theme and its color scheme; the one-argument constructor sets the color scheme to an
 * empty string.
 */
using System.Collections.Immutable;

namespace Connecter
{
    public class Theme
    {
        public string Name { get; private set; }

        public string ColorScheme { get; private set; }

        public Theme(string name) : this(name, string.Empty)
        { }

        public Theme(string name, string colorScheme)
        {
            Name = name;
            ColorScheme = colorScheme;
        }
    }
}
