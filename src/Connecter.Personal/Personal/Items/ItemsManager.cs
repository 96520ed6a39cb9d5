/*
 * Supplies the MEF-exported IItemsManager by passing thirteen injected services, unchanged and in
 * the same order, to ItemsManagerBase. It adds no behavior of its own.
 */
using System.ComponentModel.Composition;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.DataAccess;
using sybelio;
using sybelio.IO;

namespace Connecter.Personal.Items
{
    /// <summary>
    /// With the Shared policy, one instance per composition container serves every import of
    /// IItemsManager. MEF can export the class even though it is internal.
    /// </summary>
    [Export(typeof(IItemsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemsManager : ItemsManagerBase
    {
        /// <summary>
        /// MEF builds the class through this constructor and resolves each parameter from container
        /// exports. If any one of them cannot be satisfied, composition of this part fails.
        /// </summary>
        [ImportingConstructor]
        public ItemsManager(
            IItemsCache itemsCache,
            IFileSystem fileSystem,
            IItemsFactory itemsFactory,
            IPermissionsManager permissionsManager,
            ICachedFileInfoDataProvider cachedFileInfoProvider,
            IMaxFilesManager maxFilesManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ITransactionManager transactionManager,
            IItemAttributesContainer itemAttributesContainer,
            ICataloguedItemsContainer cataloguedItemsContainer,
            IConcurrencyManager concurrencyManager,
            IItemsActionExecutionManager actionExecutionManager,
            IItemPathChangeService itemPathChangeService
            )
            : base(itemsCache, fileSystem, itemsFactory, permissionsManager, cachedFileInfoProvider, maxFilesManager, 
                workspaceServiceProvider, transactionManager, itemAttributesContainer, cataloguedItemsContainer,concurrencyManager, actionExecutionManager, itemPathChangeService)
        {
        }
    }
}
