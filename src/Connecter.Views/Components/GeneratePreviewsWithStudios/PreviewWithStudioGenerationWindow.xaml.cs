using System.Collections.Generic;
using System.Windows;
using Connecter.Controls;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Generates previews of the given items with the chosen studios, over
    /// PreviewWithStudioGenerationViewModel.
    /// </summary>
    public partial class PreviewWithStudioGenerationWindow : WindowBase
    {
        private readonly IEnumerable<IBaseItem> mItems;

        public PreviewWithStudioGenerationWindow(IEnumerable<IBaseItem> items)
        {
            mItems = items;
            InitializeComponent();
        }

        /// <summary>
        /// The items go to the view model once the window has loaded and its DataContext is in
        /// place.
        /// </summary>
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            var viewModel = DataContext as IInitializableViewModel<IEnumerable<IBaseItem>>;
            viewModel?.Initialize(mItems);
        }

        /// <summary>
        /// A studio's picture (and its downloaded status) loads once its view is loaded (the row
        /// view model's IsViewLoaded).
        /// </summary>
        private void OnStudioItemLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var studio = ((FrameworkElement)sender).DataContext as IVirtualizedDataGridRowViewModel;
            if (studio != null)
                studio.IsViewLoaded = true;
        }
    }
}
