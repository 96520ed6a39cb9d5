/*
 * Builds the shared-property definition editor and, when its DataContext implements
 * IInitializableViewModel, initializes that view model with the optional definition, which is null
 * for a new one.
 */
namespace Connecter.Views
{
    using System.Windows.Controls;
    using Model.BusinessObjects;
    using ViewModels;

    /// <summary>
    /// Interaction logic for AddSharedCustomPropertyDefinitionView.xaml
    /// </summary>
    public partial class AddSharedCustomPropertyDefinitionView : UserControl
    {
        public AddSharedCustomPropertyDefinitionView(ISharedCustomPropertyDefinition definition = null)
        {
            InitializeComponent();

            var viewModel = this.DataContext as IInitializableViewModel<ISharedCustomPropertyDefinition>;
            viewModel?.Initialize(definition);
        }
    }
}
