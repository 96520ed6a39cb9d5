/*
 * Definition change that names a shared value to drop, identified by the value object itself
 * rather than by its Guid or its raw value.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    public class RemovedSharedCustomPropertyValue : CustomPropertyDefinitionChange
    {
        #region Public Properties

        public ISharedCustomPropertyValue SharedCustomPropertyValue { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public RemovedSharedCustomPropertyValue(ISharedCustomPropertyValue sharedCustomPropertyValue)
        {
            this.SharedCustomPropertyValue = sharedCustomPropertyValue;
        }

        #endregion Public Constructors
    }
}
