/*
 * Exported as a shared descriptor for the Statuses supply type. It builds a new
 * SelectedWorkflowStatusesSupplyAction from its imported type system, settings manager and
 * catalogued items container, together with the statuses selected in the given state.
 */
using System.ComponentModel.Composition;

namespace Connecter.Model
{
    [Export(typeof(Connecter.Model.Items.IItemsSupplyActionDescriptor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class SelectedWorkflowStatusesSupplyActionDescriptor : Connecter.Model.Items.IItemsSupplyActionDescriptor
    {
        private readonly IItemTypeSystem mTypeSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;

        /// <summary>
        /// Reported as not cachable; each created action captures the status selection current at
        /// its creation.
        /// </summary>
        public bool IsActionCachable => false;

        [ImportingConstructor]
        public SelectedWorkflowStatusesSupplyActionDescriptor(
            IItemTypeSystem typeSystem, ISettingsManager settingsManager, ICataloguedItemsContainer cataloguedItemsContainer)
        {
            mTypeSystem = typeSystem;
            mSettingsManager = settingsManager;
            mCataloguedItemsContainer = cataloguedItemsContainer;
        }

        public bool CanCreateAction(ItemsSupplyType supplyType) => supplyType == ItemsSupplyType.Statuses;

        /// <summary>
        /// The selection's Items sequence is passed as it is; the action stores it and enumerates
        /// it whenever it queries or matches statuses.
        /// </summary>
        public IItemsSupplyAction Create(ICurrentStateService state) => 
			new SelectedWorkflowStatusesSupplyAction(mTypeSystem, mSettingsManager, mCataloguedItemsContainer, state.StatusesSelection.Items);
    }
}
