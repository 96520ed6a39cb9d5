/*
 * Domain event for a change to a property instance's value. It carries the instance together with
 * its previous and new values, and all three are fixed at construction because the setters are
 * private. The constructor's third parameter becomes NewValue.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    public class CustomPropertyInstanceValueChanged : IDomainEvent
    {
        #region Public Properties

        public ICustomPropertyInstance PropertyInstance { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public CustomPropertyInstanceValueChanged(ICustomPropertyInstance propertyInstance, object oldValue, object value)
        {
            this.PropertyInstance = propertyInstance;
            this.OldValue = oldValue;
            this.NewValue = value;
        }

        #endregion Public Constructors
    }
}
