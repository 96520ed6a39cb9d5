/*
 * Switches the WPF application's resources to a theme dictionary taken from the assembly marked
 * with ViewsAssemblyAttribute. The SetTheme overloads all end in SetTheme(Theme). That method
 * builds a component URI from the theme name and the optional color scheme, loads the dictionary,
 * and makes it the application's resources. Only after that does it record CurrentTheme.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using sybelio.Diagnostics;

namespace Connecter
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IThemeManager))]
    internal class ThemeManager : IThemeManager
    {
        #region public properties

        public Theme CurrentTheme
        {
            get; private set;
        }

        public IEnumerable<Theme> AvailableThemes
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region constructor

        public ThemeManager()
        {
        }

        #endregion

        #region setters

        public void SetTheme(Theme theme)
        {
            // If loading or applying throws, CurrentTheme keeps the previous theme because it is
            // assigned last.
            ApplyTheme(LoadThemeDictionary(theme));
            CurrentTheme = theme;
        }

        public void SetTheme(string themeName)
        {
            SetTheme(themeName, string.Empty);
        }

        public void SetTheme(string themeName, string colorScheme)
        {
            SetTheme(new Theme(themeName, colorScheme));
        }

        #endregion

        #region private methods

        private void ApplyTheme(ResourceDictionary theme)
        {
            // Replaces the whole resource dictionary rather than merging into it, so resources
            // from the previous theme are no longer reachable here.
            Application.Current.Resources = theme;
        }

        private ResourceDictionary LoadThemeDictionary(Theme theme)
        {
            // Single throws unless exactly one loaded assembly carries the attribute. The views
            // assembly must therefore already be loaded.
            Assembly viewsAssembly = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetCustomAttributes(typeof(ViewsAssemblyAttribute), true).Any());
            AssemblyName assemblyName = viewsAssembly.GetName();
            string colorSchemeSlug = string.IsNullOrEmpty(theme.ColorScheme) ? string.Empty : "." + theme.ColorScheme;
            // Pack-style component path, e.g. name "Dark" and scheme "Blue" give "/<assembly short
            // name>;component/Themes/Dark.Blue.xaml".
            string uriStr = "/" + assemblyName.Name + ";component/Themes/" + theme.Name + colorSchemeSlug + ".xaml";
            var uri = new Uri(uriStr, UriKind.Relative);
            // The as cast gives null when the XAML root is not a ResourceDictionary, and that null
            // is then applied as the application's resources.
            var themeDictionary = Application.LoadComponent(uri) as ResourceDictionary;
            return themeDictionary;
        }

        #endregion
    }
}
