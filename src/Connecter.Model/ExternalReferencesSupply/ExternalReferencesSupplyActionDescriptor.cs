/*
 * Provides, through MEF composition, the factory for the external-references supply type. One
 * shared instance holds the five services passed to its importing constructor. For each call to
 * Create it passes those services, together with the current items of the given state service, to
 * a new ExternalReferencesSupplyAction.
 */
namespace Connecter.Model.ExternalReferencesSupply {
    using sybelio.IO;
    using Items;
    using System.ComponentModel.Composition;

    /// <summary>
    /// With the shared creation policy, the container hands this one instance to every importer of
    /// IItemsSupplyActionDescriptor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IItemsSupplyActionDescriptor))]
    internal class ExternalReferencesSupplyActionDescriptor : IItemsSupplyActionDescriptor {

        private readonly IFileSystem mFileSystem;
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IItemsManager mItemsManager;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMaxAssetsManager mMaxAssetsManager;

        public bool IsActionCachable {
            get { return false; }
        }

        [ImportingConstructor]
        public ExternalReferencesSupplyActionDescriptor(
            IFileSystem fileSystem,
            IItemTypeSystem typeSystem,
            IItemsManager itemsManager,
            ISettingsManager settingsManager,
            IMaxAssetsManager maxAssetsManager) {
            this.mFileSystem = fileSystem;
            this.mTypeSystem = typeSystem;
            this.mItemsManager = itemsManager;
            this.mSettingsManager = settingsManager;
            this.mMaxAssetsManager = maxAssetsManager;
        }

        public bool CanCreateAction(ItemsSupplyType supplyType) {
            // Only the ExternalReferences supply type is accepted.
            return supplyType == ItemsSupplyType.ExternalReferences;
        }

        public IItemsSupplyAction Create(ICurrentStateService currentStateService) {
            // CurrentItems is read at call time, so each action gets the items current when it was
            // created.
            return new ExternalReferencesSupplyAction(this.mFileSystem,
                this.mTypeSystem,
                this.mItemsManager,
                this.mSettingsManager,
                this.mMaxAssetsManager,
                currentStateService.CurrentItems);
        }
    }
}
