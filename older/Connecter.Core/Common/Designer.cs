using System.ComponentModel;
using System.Windows;

namespace Connecter.Common
{
    /// <summary>
    /// Provides helper methods for WPF designer.
    /// </summary>
    public static class Designer
    {
        private static bool? _isInDesignMode;

        /// <summary>
        /// Returns if the application is running in design mode.
        /// </summary>
        /// <value><c>true</c> if running in design mode; otherwise, <c>false</c>.</value>
        public static bool IsInDesignMode
        {
            get
            {
                // The result is computed once and cached for the life of the process.
                if (!_isInDesignMode.HasValue)
                {
                    DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                    // This reads the default metadata value for FrameworkElement, which the
                    // designer overrides, so it also works without a visual element.
                    _isInDesignMode = (bool)DependencyPropertyDescriptor
                        .FromProperty(prop, typeof(FrameworkElement))
                        .Metadata.DefaultValue;
                }

                return _isInDesignMode.Value;
            }
        }
    }
}
