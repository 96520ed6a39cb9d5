/*
 * Wraps one custom property definition as an entry in the add window's list. Its Name feeds the
 * parent's sorting and filtering, and its command asks the parent to start editing a new instance
 * of this definition.
 */
using Connecter.Model.BusinessObjects;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels.CustomProperties
{
    internal class CustomPropertyDefinitionForAddViewModel : IContainName
    {
        private readonly AddCustomPropertiesToItemsViewModel mParent;

        internal ICustomPropertyDefinition Definition { get; private set; }

        public string Name
        {
            get { return Definition.Name; }
        }

        public CustomPropertyDefinitionForAddViewModel(AddCustomPropertiesToItemsViewModel parent, ICustomPropertyDefinition definition)
        {
            mParent = parent;
            Definition = definition;
            AddPropertyInstanceCommand = new DelegateCommand(AddPropertyInstanceCommandAction);
        }

        public DelegateCommand AddPropertyInstanceCommand { get; private set; }

        private void AddPropertyInstanceCommandAction()
        {
            // The parent replaces whatever property is currently being edited.
            mParent.SetCurrentDefinition(Definition);
        }
    }
}
