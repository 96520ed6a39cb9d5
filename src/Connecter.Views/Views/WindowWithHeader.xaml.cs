/*
 * Puts a given element in a window owned by the application's main window and copies the element's
 * data context onto the window. A left-button press anywhere on the window drags it. The window
 * adds a string IconID dependency property, which is null by default.
 */
using Connecter.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for WindowWithHeader.xaml
    /// </summary>
    public partial class WindowWithHeader : WindowBase
    {
        #region Properties

        /// <summary>
        /// Because IconID is a dependency property, XAML bindings and styles can set it. Those
        /// bypass the CLR wrapper below, so logic placed in the wrapper would not run for them.
        /// </summary>
        public static readonly DependencyProperty IconIDProperty =
            DependencyProperty.Register("IconID", typeof(string), typeof(WindowWithHeader),
            new PropertyMetadata(null));

        public string IconID
        {
            get { return (string)GetValue(IconIDProperty); }
            set { SetValue(IconIDProperty, value); }
        }

        #endregion

        #region Constructors

        public WindowWithHeader(FrameworkElement content)
        { 

            InitializeComponent();

            Owner = Application.Current.MainWindow;

            Content = content;
            DataContext = content.DataContext;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove needs the left button to be down, and that holds here because it is called
            // from the left-button-down handler.
            DragMove();
        }

        #endregion
    }
}
