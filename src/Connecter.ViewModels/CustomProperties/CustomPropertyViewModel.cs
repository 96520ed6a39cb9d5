/*
 * Holds the single property instance being edited in the add window and exposes it through
 * IContainCustomProperties as a one-element sequence.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using sybelio;


namespace Connecter.ViewModels.CustomProperties
{
    internal class CustomPropertyViewModel : BaseViewModel, IContainCustomProperties
    {
        public IEnumerable<ICustomPropertyInstance> CustomProperties
        {
            // A new one-element array is built on every read, so callers cannot change what the
            // view model holds.
            get { return new[] {PropertyInstance}; }
        }

        internal ICustomPropertyInstance PropertyInstance { get; private set; }

        public CustomPropertyViewModel(ICustomPropertyInstance propertyInstance)
        {
            PropertyInstance = propertyInstance;
        }

        public event SingleValueArgsEventHandler<IEnumerable<ICustomPropertyInstance>> CustomPropertiesAdded;
        public event SingleValueArgsEventHandler<IEnumerable<ICustomPropertyInstance>> CustomPropertiesRemoved;
    }
}
