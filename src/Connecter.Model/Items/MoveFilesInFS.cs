/*
 * Context-menu command that moves the selected items into a folder the user picks. GetStatus
 * chooses the singular or plural title and whether the command is enabled. OnExecute shows a
 * folder browser and hands the selected items' results to the copy/move service with the default
 * move option, logging any failure instead of rethrowing it.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    /// <summary>
    /// With the Shared creation policy, a single instance of this command serves every import.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class MoveFilesInFS : AdditionalContextMenuCommandBase
    {
        private const string MoveFilesTittle = "Move files";
        private const string MoveSingleFileTitle = "Move file";

        private readonly IItemsManager mItemsManager;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly ICopyMoveFilesApplicationService mCopyMoveService;


        public override string ID
        {
            get { return "MoveFiles"; }
        }

        public override double OrderingPriority
        {
            get { return 133; }
        }


        [ImportingConstructor]
        public MoveFilesInFS(IItemsManager itemsManager, IFolderBrowserDialog folderBrowserDialog,
                             ICopyMoveFilesApplicationService copyMoveFilesApplicationService)
        {
            mItemsManager = itemsManager;
            mFolderBrowserDialog = folderBrowserDialog;
            mCopyMoveService = copyMoveFilesApplicationService;
        }


        /// <summary>
        /// A stack target gives a disabled command with the single-file title. More than one
        /// selected item gives "Move files"; one item, or none, gives "Move file", enabled.
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (ctx.TargetsStack)
            {
                return new CommandStatus(MoveSingleFileTitle,
                                                             CommandAvailability.Disabled);
            }

            return ctx.SelectedItems.Count() > 1
                       ? new CommandStatus(MoveFilesTittle, CommandAvailability.Enabled)
                       : new CommandStatus(MoveSingleFileTitle,
                                                               CommandAvailability.Enabled);
        }

        /// <summary>
        /// Declared async void, so the caller cannot await completion; errors from the move are
        /// handled by the catch below.
        /// </summary>
        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var dialogResult = mFolderBrowserDialog.ShowDialog("select folder");

            // Cancelling the folder dialog ends the command before the service is called.
            if (dialogResult.IsCanceled)
            {
                return;
            }

            var destinationFolder = dialogResult.DirectoryPath;

            try
            {
                // ConfigureAwait(false) lets the continuation run off the calling context; only
                // logging can run after it.
                await
                    mCopyMoveService.CopyOrMoveItemsToRepositoryAsync(destinationFolder,
                                                                      ctx.SelectedItems.Select(r => r.Result).ToArray(),Model.CopyMoveOptions.MoveWithDefaultOptions).
                        ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while moving items");
            }
        }
    }
}
