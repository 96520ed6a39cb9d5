/*
 * Tool-menu entry for batch renaming. It checks the current selection and, when that passes, opens
 * the rename window through the shared presenter service. Missing items count toward the minimum
 * selection but are never passed to the window.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Connecter.Diagnostics;
using Connecter.Extensibility;
using Connecter.Services;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.BatchRenameAssets
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IToolPlugin))]
    public class BatchRenameAssetsToolPlugin : ToolPluginBase
    {
        private readonly IItemsSelection mItemsSelection;
        private readonly IMessageDialog mMessageDialog;
        private readonly IBatchRenameAssetsPresenterService mBatchRenameAssetsPresenterService;

        [ImportingConstructor]
        public BatchRenameAssetsToolPlugin(IItemsSelection itemsSelection, IMessageDialog messageDialog, IBatchRenameAssetsPresenterService batchRenameAssetsPresenterService)
            : base("Batch Rename Assets", PluginAvailability.Enabled, ToolPluginGroups.Group1, 10)
        {
            mItemsSelection = itemsSelection;
            mMessageDialog = messageDialog;
            mBatchRenameAssetsPresenterService = batchRenameAssetsPresenterService;
        }

        public override void Run()
        {
            // This counts every selected item, including missing ones. With two selected of which
            // one is missing, the check passes and the window opens with a single asset.
            if(mItemsSelection.GetAllSelectedItems().Count < 2)
            {
                // The warning task is not awaited, so Run returns before the dialog is closed.
                mMessageDialog.ShowWarnAsync("Please select at least two assets", "OK");
                return;
            }
            // Despite its name, missingItems holds the selected items that are not missing.
            var missingItems = mItemsSelection.GetAllSelectedNonMissingItems();

            // For example, two selected items that are both missing end up here with a warning.
            if(missingItems.Count == 0)
            {
                mMessageDialog.ShowWarnAsync("Renaming missing items is not supported", "OK");
                return;
            }

            mBatchRenameAssetsPresenterService.Show(missingItems);
        }
    }
}
