/*
 * Switches the running WPF application to a theme by loading a XAML resource dictionary from the
 * assembly marked with ViewsAssemblyAttribute. The string overloads build a Theme and pass it to
 * SetTheme(Theme), which loads the dictionary, installs it, and then records the theme. MEF
 * exports one shared instance.
 */
namespace Connecter
{
    using Connecter.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Baml2006;
    using System.Windows.Markup;

    [Export(typeof(IThemeManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ThemeManager : IThemeManager
    {
        public Theme CurrentTheme { get; private set; }

        public IEnumerable<Theme> AvailableThemes
        {
            get { throw new NotImplementedException(); }
        }

        public ThemeManager()
        {
        }

        public void SetTheme(Theme theme)
        {
            ApplyTheme(LoadThemeDictionary(theme));
            // Assigned only after loading and applying return, so an exception leaves the previous
            // CurrentTheme in place.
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

        private static void ApplyTheme(ResourceDictionary theme)
        {
            // Replaces the whole application dictionary rather than merging into it.
            Application.Current.Resources = theme;
        }

        private static ResourceDictionary LoadThemeDictionary(Theme theme)
        {
            // Single throws unless exactly one loaded assembly carries the attribute.
            Assembly clientAssembly = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetCustomAttributes(typeof(ViewsAssemblyAttribute), true).Any());
            AssemblyName clientAssemblyName = clientAssembly.GetName();
            string colorSchemeString = string.IsNullOrEmpty(theme.ColorScheme) ? string.Empty : "." + theme.ColorScheme;
            // For example, Name "Dark" with ColorScheme "Blue" gives Themes/Dark.Blue.xaml, and an
            // empty scheme gives Themes/Dark.xaml.
            string path = "/" + clientAssemblyName.FullName + ";component/Themes/" + theme.Name + colorSchemeString + ".xaml";
            var uri = new Uri(path, UriKind.Relative);
            // The as cast yields null when the component is not a ResourceDictionary.
            return Application.LoadComponent(uri) as ResourceDictionary;
        }
    }
}
