/*
 * Code-behind for the catalogue window opened by the tagging tool. It closes on
 * ApplicationCommands.Close or when an ICloseRequestViewModel data context raises its close
 * request, and it focuses itself once loaded and drags on a left mouse press.
 */
using System.Windows;
using System.Windows.Input;

using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views.ItemsCatalogger
{
    #region [ItemsCataloggerWindow Class]
    /// <summary>
    /// Interaction logic for ItemsCataloggerWindow.xaml
    /// </summary>
    public partial class ItemsCataloggerWindow : ChromelessWindow
    {
        #region [Construction]

        public ItemsCataloggerWindow()
        {
            // Lets any element in this window that issues ApplicationCommands.Close close the
            // window.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s,e) => Close()));
            Loaded += OnLoadedEventHandler;

            InitializeComponent();

            var vm = DataContext as ICloseRequestViewModel;
            // A DataContext of another type leaves the window without the close-request hook.
            if (vm != null)
                vm.CloseRequest.Raised += (o, e) => Close();
        }

        #endregion
        #region [Event handlers]

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            DragMove();
        }

        void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        #endregion
    }
    #endregion
}
