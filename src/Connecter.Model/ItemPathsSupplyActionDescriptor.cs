/*
 * Acts as a MEF-exported shared factory that builds an ItemPathsSupplyAction only for the
 * ItemPaths supply type. It keeps the services injected at composition and passes them to each new
 * action together with the caller's current item paths. It reports its actions as not cachable.
 */
using System.ComponentModel.Composition;
using sybelio.IO;

namespace Connecter.Model
{
    [Export(typeof(Items.IItemsSupplyActionDescriptor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemPathsSupplyActionDescriptor : Items.IItemsSupplyActionDescriptor
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IItemsManager mItemsManager;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly ISettingsManager mSettingsManager;
        
        public bool IsActionCachable => false;

        [ImportingConstructor]
        public ItemPathsSupplyActionDescriptor(IFileSystem fileSystem, IItemTypeSystem typeSystem, IItemsManager itemsManager,
            ICurrentStateService currentStateService, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            mTypeSystem = typeSystem;
            mItemsManager = itemsManager;
            mCurrentStateService = currentStateService;
            mSettingsManager = settingsManager;
        }

        public bool CanCreateAction(ItemsSupplyType supplyType)
        {
            return supplyType == ItemsSupplyType.ItemPaths;
        }

        public IItemsSupplyAction Create(ICurrentStateService currentStateService)
        {
            // Dependencies, including the state service injected at composition, come from the
            // fields. The item paths are read from the currentStateService argument at the moment
            // of creation.
            return new ItemPathsSupplyAction(mFileSystem, mTypeSystem, mItemsManager, mCurrentStateService, mSettingsManager, currentStateService.CurrentItemPaths);
        }
    }
}
