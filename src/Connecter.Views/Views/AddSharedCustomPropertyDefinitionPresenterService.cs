/*
 * Opens the shared custom property definition editor as a modal window, either empty for adding or
 * seeded with an existing definition for updating. Each method builds an
 * AddSharedCustomPropertyDefinitionView, wraps it in a CommonWindow and blocks on ShowDialog. The
 * window's result is discarded.
 */
namespace Connecter.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using Connecter.UI;
    using Model.BusinessObjects;
    using Services;

    [Export(typeof(IAddSharedCustomPropertyDefinitionPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AddSharedCustomPropertyDefinitionPresenterService : DispatcherObjectBase<IAddSharedCustomPropertyDefinitionPresenterService>,
                                                                       IAddSharedCustomPropertyDefinitionPresenterService
    {
        [ImportingConstructor]
        public AddSharedCustomPropertyDefinitionPresenterService(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        /// <inheritdoc />
        public void Show()
        {
            var view = new AddSharedCustomPropertyDefinitionView();
            var window = new CommonWindow(view);
            window.ShowDialog();
        }

        /// <inheritdoc />
        public void ShowForUpdate(ISharedCustomPropertyDefinition definition)
        {
            // The view hands this definition to its view model's Initialize, while Show relies on
            // the view's default of null.
            var view = new AddSharedCustomPropertyDefinitionView(definition);
            var window = new CommonWindow(view);
            window.ShowDialog();
        }
    }
}
