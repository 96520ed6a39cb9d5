using System;
using System.Threading.Tasks;

using sybelio.Diagnostics;

using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Represents the command that shares a preview of the latest version of an item
    /// </summary>
    internal class ShareVersionItemsContetMenuCommand : VCSItemsContextMenuCommandBase
    {
        private const string Title = "(DEV) Share Latest Version Preview";

        private readonly ITextInputDialog mTextInputDialog;
        private readonly VersionControlSystem mVersionControlSystem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareVersionItemsContetMenuCommand" /> class.
        /// </summary>
        public ShareVersionItemsContetMenuCommand(
            ITextInputDialog textInputDialog,
            VersionControlSystem versionControlSystem)
        {
            mTextInputDialog = textInputDialog;
            mVersionControlSystem = versionControlSystem;
        }

        /// <summary>
        /// Gets the menu item status for the specified context
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Internal features are checked first, so outside internal builds the entry stays
            // hidden whatever the selection is.
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return CommandStatus.NotAvailable;
            }

            // Only a single target item that already has versions qualifies, because the share
            // call needs a last version to preview.
            return ctx.TargetsSingleItem && ctx.Target.Item.HasVersions() ? CommandStatus.Enabled(Title) : CommandStatus.NotAvailable;
        }

        /// <summary>
        /// Implementation of the actual command (invoked when the user clicks on the menu item).
        /// </summary>
        /// <param name="ctx">The context the command is invoked in</param>
        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The method is async void, so an exception that escapes it cannot be observed by the
            // caller; the catch logs it instead.
            try
            {
                var item = ctx.Target.Item;

                // ConfigureAwait(false) means the code after this await may run off the thread
                // that invoked the command.
                var link = await mVersionControlSystem
                    .ShareContentAsync(item, item.GetLastVersion())
                    .ConfigureAwait(false);

                var dialogOptions = new TextInputDialogOptions("Link")
                {
                    InitialText = link
                };

                // The dialog task is not awaited, so this method returns while the link dialog is
                // still open.
                mTextInputDialog.ShowDialogAsync(dialogOptions);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while sharing item");
            }
        }
    }
}
