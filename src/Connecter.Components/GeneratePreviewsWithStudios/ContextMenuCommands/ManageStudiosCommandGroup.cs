/*
 * Groups the studio-management context-menu commands under one entry and decides whether that
 * entry appears. MEF composition calls the constructor through ImportingConstructor. The
 * constructor builds the three child commands once and gives each the dependencies it needs, so
 * they share the same popup queue and generation manager. The group keeps the manager only for its
 * own availability check, which requires internal features to be enabled and a single selected
 * item whose extension the manager supports.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using sybelio.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System.Linq;

namespace Connecter.Components.GeneratePreviewsWithStudios.ContextMenuCommands
{
    internal class ManageStudiosCommandGroup : IItemsContextMenuCommandGroup, IOrderable
    {
        // -- Fields --

        private readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;
        
        // -- Properties --

        public string ID
        {
            // The ID is the runtime class name, so renaming the class changes the ID.
            get { return GetType().Name; }
        }

        public double OrderingPriority
        {
            // This is a fixed position among orderable groups, and it only has meaning relative to
            // the priorities of other groups.
            get { return 5d; }
        }

        public ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.ManagePreviews; }
        }

        public IEnumerable<IItemsContextMenuCommand> ContextMenuCommands { get; private set; }

        // -- Constructor --

        [ImportingConstructor]
        public ManageStudiosCommandGroup(
            IFileSystem fileSystem,
            IMessageDialog messageDialog,
            ISettingsDialog settingsDialog,
            IFolderBrowserDialog folderBrowserDialog,
            IPopupNotificationsQueue popupNotificationsQueue,
            IPreviewStudiosApplicationService previewStudiosApplicationService,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager
            )
        {
            mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;
            ContextMenuCommands = new IItemsContextMenuCommand[]
            {
                new AddNewStudioToLocalFolder(previewStudiosApplicationService),
                new PackageStudioForWeb(
                    fileSystem,
                    messageDialog,
                    settingsDialog,
                    popupNotificationsQueue,
                    itemPreviewWithStudioGenerationManager),
                new GenerateManifestCommand(
                    folderBrowserDialog,
                    popupNotificationsQueue,
                    itemPreviewWithStudioGenerationManager
                    )
            };
        }

        // -- Methods --

        public CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
                return CommandStatus.NotAvailable;

            // The manager must support the extension of every selected item. The lambda reads
            // r.Result.Extension, so each selected entry is expected to carry a Result.
            if (ctx.TargetsSingleItem &&
                ctx.SelectedItems.All(r => mItemPreviewWithStudioGenerationManager.SupportsStudio(r.Result.Extension)))
            {
                return CommandStatus.Enabled("(INT) New Studio");
            }
            else
            {
                return CommandStatus.NotAvailable;
            }
        }
    }
}
