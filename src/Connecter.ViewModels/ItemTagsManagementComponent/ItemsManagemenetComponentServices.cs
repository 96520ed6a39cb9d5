/*
 * Holds the services used by the item-tags management component in one object. The constructor
 * sets each of them once, and callers read them through properties whose setters are private.
 */
using System.Windows;
using Connecter.Model;
using Connecter.Services;
using sybelio.Collections;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    class ItemsManagemenetComponentServices
    {
        public ITagsManager TagsManager { get; private set; }
        public IIconsProvider IconsProvider { get; private set; }
        public IDispatcherService Dispatcher { get; private set; }
        public IMessageDialog MessageDialog { get; private set; }
        /// <summary>
        /// This value is not stored. Each read goes to StateService, so it follows the service's
        /// current selection and fails if StateService was never set.
        /// </summary>
        public ITagsSelection TagsSelection { get { return StateService.TagsSelection; } }
        public ICurrentStateService StateService { get; private set; }
        public IRootTagsContainer RootTagsContainer { get; private set; }
        public IPermissionsManager PermissionsManager { get; private set; }
        public ITreeAdapter<ITag> WrappedObjectTreeAdapter { get; private set; }
        public ITagsApplicationService TagsApplicationSErvice { get; private set; }
        public IItemsTaggingApplicationService ItemsTaggingApplicationService { get; private set; }

        /// <summary>
        /// Each argument is stored as given, with no null checks. The order of the assignments does
        /// not matter, because none of them reads another property.
        /// </summary>
        public ItemsManagemenetComponentServices(
            ITagsManager tagsManager,
            IRootTagsContainer tagsContainer,
            IDispatcherService dispatcher,
            ICurrentStateService currentStateService,
            ITreeAdapter<ITag> wrappedObjectTreeAdapter,
            IMessageDialog messageDialog,
            IPermissionsManager permissionsManager,
            IIconsProvider iconsProvider,
            ITagsApplicationService tagsApplicationSErvice,
            IItemsTaggingApplicationService itemsTaggingApplicationService
            )
        {
            TagsManager = tagsManager;
            Dispatcher = dispatcher;
            RootTagsContainer = tagsContainer;
            StateService = currentStateService;
            WrappedObjectTreeAdapter = wrappedObjectTreeAdapter;
            MessageDialog = messageDialog;
            PermissionsManager = permissionsManager;
            ItemsTaggingApplicationService = itemsTaggingApplicationService;
            IconsProvider = iconsProvider;
            TagsApplicationSErvice = tagsApplicationSErvice;
        }
    }
}
