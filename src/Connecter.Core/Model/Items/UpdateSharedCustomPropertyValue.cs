/*
 * Definition change that pairs an existing shared value, identified by the object itself, with a
 * new raw value typed as object.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    public class UpdateSharedCustomPropertyValue : CustomPropertyDefinitionChange
    {
        #region Public Properties

        public ISharedCustomPropertyValue SharedCustomPropertyValue { get; private set; }

        public object NewValue { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public UpdateSharedCustomPropertyValue(ISharedCustomPropertyValue sharedCustomPropertyValue, object newValue)
        {
            this.SharedCustomPropertyValue = sharedCustomPropertyValue;
            this.NewValue = newValue;
        }

        #endregion Public Constructors
    }
}
