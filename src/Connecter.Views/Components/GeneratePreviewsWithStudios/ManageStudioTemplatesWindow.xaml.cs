using System.Collections.Generic;
using System.Windows;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Renames and removes studio templates, over ManageStudioTemplatesViewModel.
    /// </summary>
    public partial class ManageStudioTemplatesWindow : WindowBase
    {
        private readonly IEnumerable<IRenderWithStudioTemplate> mTemplates;

        public ManageStudioTemplatesWindow(IEnumerable<IRenderWithStudioTemplate> templates)
        {
            mTemplates = templates;
            InitializeComponent();
        }

        /// <summary>
        /// The templates go to the view model once the window has loaded and its DataContext is in
        /// place.
        /// </summary>
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            var viewModel = DataContext as IInitializableViewModel<IEnumerable<IRenderWithStudioTemplate>>;
            viewModel?.Initialize(mTemplates);
        }
    }
}
