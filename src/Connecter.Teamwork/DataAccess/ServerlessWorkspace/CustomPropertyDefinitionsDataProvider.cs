/*
 * Stands in for custom property definition storage in serverless team workspaces: storage
 * behaviour comes from DummyDataProviderBase, and deleting a definition value does nothing.
 */
namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    using System.ComponentModel.Composition;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ICustomPropertyDefinitionsDataProvider))]
    [Export(typeof(IReadOnlyCustomPropertyDefinitionsDataProvider))]
    internal class CustomPropertyDefinitionsDataProvider : DummyDataProviderBase<CustomPropertyDefinitionEntity>, ICustomPropertyDefinitionsDataProvider
    {
        #region ICustomPropertyDefinitionsDataProvider members

        /// <summary>
        /// Has no effect, since the value entity is not read, so even a null argument passes
        /// silently.
        /// </summary>
        public void DeleteValue(CustomPropertyDefinitionValueEntity valueEntity)
        {
        }

        #endregion
    }
}
