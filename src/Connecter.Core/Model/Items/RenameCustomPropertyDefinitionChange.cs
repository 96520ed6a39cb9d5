/*
 * Definition change carrying a new name; it is one of the CustomPropertyDefinitionChange subtypes
 * sent with a shared definition update.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    public class RenameCustomPropertyDefinitionChange : CustomPropertyDefinitionChange
    {
        #region Public Properties

        public string Name { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public RenameCustomPropertyDefinitionChange(string name)
        {
            this.Name = name;
        }

        #endregion Public Constructors
    }
}
