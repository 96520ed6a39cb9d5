using sybelio.Native;
using System.Windows.Shell;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Controls {
    /// <summary>
    /// Borderless window base. ThrowShadow is read-only from outside and only derived classes can
    /// change it.
    /// </summary>
    public class ChromelessWindow : Window {
        private static readonly DependencyPropertyKey ThrowShadowPropertyKey =
            DependencyProperty.RegisterReadOnly("ThrowShadow", typeof(bool), typeof(ChromelessWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty ThrowShadowProperty = ThrowShadowPropertyKey.DependencyProperty;

        public bool ThrowShadow {
            get { return (bool)GetValue(ThrowShadowProperty); }
            protected set { SetValue(ThrowShadowPropertyKey, value); }
        }

        static ChromelessWindow() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromelessWindow), new FrameworkPropertyMetadata(typeof(ChromelessWindow)));
        }

        public ChromelessWindow() {
            // With DWM composition, WindowChrome removes the caption and resize border. Without
            // it, NonAeroInitialization makes a transparent layered window instead.
            if (NativeMethods.DwmIsCompositionEnabled()) {
                var windowChrome = new WindowChrome();
                windowChrome.CaptionHeight = 0;
                windowChrome.GlassFrameThickness = new Thickness(1);
                windowChrome.ResizeBorderThickness = new Thickness(0);
                windowChrome.CornerRadius = new CornerRadius();
                windowChrome.UseAeroCaptionButtons = false;
                SetValue(WindowChrome.WindowChromeProperty, windowChrome);
            }
            else
                NonAeroInitialization();
            WindowStyle = WindowStyle.None;
            ThrowShadow = false;
            // A missing Font_1 resource gives null here instead of throwing.
            this.FontFamily = Application.Current.TryFindResource("Font_1") as FontFamily;
        }

        protected virtual void NonAeroInitialization() {
            WindowStyle = WindowStyle.None;
            // WPF allows transparency only with WindowStyle None and before the window is shown,
            // which is why WindowStyle is set first.
            AllowsTransparency = true;
            ThrowShadow = false;
        }
    }
}
