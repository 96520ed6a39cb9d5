/*
 * Base type for the changes that UpdateSharedCustomPropertyDefinitionAsync receives.
 * AddSharedCustomPropertyValue carries a raw new value, typed as object, with no conversion done
 * here.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    public class CustomPropertyDefinitionChange
    {
        #region Public Constructors

        public CustomPropertyDefinitionChange()
        {
        }

        #endregion Public Constructors
    }

    public class AddSharedCustomPropertyValue : CustomPropertyDefinitionChange
    {
        #region Public Properties

        public object Value { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public AddSharedCustomPropertyValue(object value)
        {
            this.Value = value;
        }

        #endregion Public Constructors
    }
}
