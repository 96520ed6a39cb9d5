/*
 * Answers custom property instance lookups for serverless team workspaces, where no instances are
 * kept. Both queries return an empty sequence whatever the input, and the remaining provider
 * behaviour comes from DummyDataProviderBase. As a non-shared part, each import gets its own
 * instance.
 */
namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    #region using...

    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    #endregion

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ICustomPropertyInstancesDataProvider))]
    [Export(typeof(IReadOnlyCustomPropertyInstancesDataProvider))]
    internal class CustomPropertyInstancesDataProvider : DummyDataProviderBase<CustomPropertyInstanceEntity>, ICustomPropertyInstancesDataProvider
    {
        #region ICustomPropertyInstancesDataProvider members

        /// <summary>
        /// Any item ID, including zero or negative ones, yields an empty sequence rather than null.
        /// </summary>
        public IEnumerable<CustomPropertyInstanceEntity> GetPropertiesForItemByID(long itemID)
        {
            return Enumerable.Empty<CustomPropertyInstanceEntity>();
        }

        /// <summary>
        /// Also empty for a null value, since the argument is never read.
        /// </summary>
        public IEnumerable<CustomPropertyInstanceEntity> GetInstancesWithSharedValue(ISharedCustomPropertyValue value)
        {
            return Enumerable.Empty<CustomPropertyInstanceEntity>();
        }

        #endregion
    }
}
