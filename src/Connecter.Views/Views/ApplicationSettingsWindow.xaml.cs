/*
 * Settings window that loads its XAML, stores the requested mode and, for Normal mode, places the
 * normal settings view inside its root grid.
 */
using System.Windows;

namespace Connecter.Views
{
    public partial class ApplicationSettingsWindow : ApplicationSettingsWindowBase
    {
        public ApplicationSettingsWindow(SettingsWindowMode mode)
        {
            this.InitializeComponent();

            this.SettingsWindowState = mode;
            // Only Normal has a case, so any other value leaves the root grid without an added
            // view.
            switch (this.SettingsWindowState)
            {
                case SettingsWindowMode.Normal:
                    this.rootGrid.Children.Add(new ApplicationSettingsNormalView());
                    break;
            }
        }
    }
}
