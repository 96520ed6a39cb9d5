/*
 * Stores dynamic subsets in the local database for serverless team workspaces.
 * CommonDataProviderBase handles querying and saving; this class adds only lookup by ID and its
 * place in the order in which providers save their changes.
 */
namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    #region using...

    using System.ComponentModel.Composition;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    #endregion

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IDynamicSubsetsDataProvider))]
    [Export(typeof(IReadOnlyDynamicSubsetsDataProvider))]
    internal class DynamicSubsetsDataProvider :
        CommonDataProviderBase<DynamicSubsetEntity>, IDynamicSubsetsDataProvider
    {
        public DynamicSubsetsDataProvider()
            : base(TargetResources.LocalDatabase)
        {
        }

        #region Overriden properties

        /// <summary>
        /// Position of this provider when pending changes are saved together with other providers,
        /// taken from the shared priority table.
        /// </summary>
        public override double SavingChangesOrderingPriority
        {
            get
            {
                return DataProviderSavingChangedOrderingPriorities.DynamicSubsets;
            }
        }

        #endregion

        #region IDynamicSubsetsDataProvider members

        /// <summary>
        /// Delegates to the base FirstOrDefault with an ID-equality predicate, so at most one
        /// entity is returned even if several matched.
        /// </summary>
        public DynamicSubsetEntity GetByID(long id)
        {
            return FirstOrDefault(e => e.ID == id);
        }

        #endregion
    }
}
