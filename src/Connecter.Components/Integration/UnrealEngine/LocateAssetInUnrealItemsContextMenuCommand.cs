/*
 * Adds a single-item context-menu entry that asks a running editor to reveal an item that passes
 * IsUassetFile. OnExecute requests the active projects through UnrealIntegrationMessageSender. It
 * stops with a notice when the list is empty or every result failed. Otherwise LocateAssetAsync
 * picks a matching successful project and sends it a LocateUAsset request. ProcessResult turns the
 * reply status into a success popup, a specific error popup or a generic one. Unexpected
 * exceptions are logged and shown as an unexpected-error popup.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
    using Connecter.IO;
    using Connecter.Messaging;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Services;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;

    [SuppressMessage("Sonar Code Smell", "S101:Rule \"Types should be named in PascalCase\"")]
    internal class LocateAssetInUnrealItemsContextMenuCommand : ItemsContextMenuCommandBase
    {
        public const String CommandID = "UneralEngine_LocateAssetInUnreal";
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly UnrealIntegrationMessageSender mMessageSender;

        public override String ID => CommandID;

        /// <summary>
        /// This command does not override OrderingPriority, unlike the two extract commands.
        /// </summary>
        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ExternalOperations;

        public LocateAssetInUnrealItemsContextMenuCommand(IPopupNotificationsQueue popupNotificationsQueue, UnrealIntegrationMessageSender messageSender)
        {
            mPopupNotificationsQueue = popupNotificationsQueue;
            mMessageSender = messageSender;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if(IsAvailableFor(ctx))
            {
                return CommandStatus.Enabled("Locate Asset in UE Editor");
            }

            return CommandStatus.NotAvailable;
        }

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The target is read before the try block. Availability requires TargetsSingleItem, so
            // there is exactly one item to locate.
            var asset = ctx.Target.Item;
            try
            {
                var getActiveProjectResults = await mMessageSender.GetActiveProjectsAsync().ConfigureAwait(false);
                // An empty result list means there is nothing to query, which is reported
                // differently from a failed query.
                if(getActiveProjectResults.Count == 0)
                {
                    mPopupNotificationsQueue.PushNotification("There are no active projects");
                    return;
                }

                // The command stops only when every result failed. With three results of which two
                // failed, it continues, and the one successful result can still be used.
                if(getActiveProjectResults.All(r => r.HasFailed))
                {
                    mPopupNotificationsQueue.PushNotification("Retrieving active project failed");
                    return;
                }

                await LocateAssetAsync(asset, getActiveProjectResults).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error while locating asset");
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        private Boolean IsAvailableFor(ItemsContextMenuCommandContext ctx)
        {
            // The && short-circuits, so Target.Item is only read when the context targets a single
            // item.
            return ctx.TargetsSingleItem && ctx.Target.Item.IsUassetFile();
        }

        private async Task LocateAssetAsync(IBaseItem asset, IReadOnlyList<GetActiveProjectResult> getActiveProjectResults)
        {
            // Failed results are filtered out before Response is read. The first successful result
            // whose ProjectContentDirectoryFullPath passes IsParentOf against the asset's
            // directory wins, so when several projects match, list order decides.
            var relevantActiveProject = getActiveProjectResults.Where(r => r.IsSuccessful)
                                                                  .FirstOrDefault(r => r.Response.ProjectContentDirectoryFullPath.IsParentOf(asset.DirectoryPath));
            if(relevantActiveProject != null)
            {
                // The request goes on the matched result's own Session and carries the asset's
                // FilePath.
                var result = await mMessageSender.SendAsync(relevantActiveProject.Session, new LocateUAsset(asset.FilePath)).ConfigureAwait(false);
                ProcessResult(result);
            }
            else
            {
                // This is reached when at least one query succeeded but no successful project's
                // content directory matched the asset.
                mPopupNotificationsQueue.PushWarnNotification("There are not active projects that contain this asset", null);
            }
        }

        private void ProcessResult(SendTcpRequestResponseResult<GenericResponse> result)
        {
            // Exactly three outcomes are possible: Successful gives a success popup, ReceivedError
            // gives a specific or generic error, and every other status gives the generic error.
            switch(result.Status)
            {
                case SendTcpRequestResponseStatus.Successful:
                    PushAssetLocatedSuccesffuly();
                    break;

                case SendTcpRequestResponseStatus.ReceivedError:
                    Log.Error("Error while locating asset. Error: {0}", result.ErrorResponse);
                    // ErrorCode 500 is the only code given its own description. Any other error
                    // code gets the generic failure popup, after the error response has been
                    // logged.
                    if(result.ErrorResponse.ErrorCode == 500)
                    {
                        PushLocatingAssetFailed(errorDescription: "The asset is not from the current project");
                    }
                    else
                    {
                        PushLocatingAssetFailed();
                    }
                    break;

                default:
                    PushLocatingAssetFailed();
                    break;
            }
        }

        /// <summary>
        /// When errorDescription is left at its default of null, the popup shows only the fixed
        /// title.
        /// </summary>
        private void PushLocatingAssetFailed(String errorDescription = null)
        {
            mPopupNotificationsQueue.PushErrorNotification("Locating asset failed", errorDescription);
        }

        private void PushAssetLocatedSuccesffuly()
        {
            mPopupNotificationsQueue.PushNotification("Asset located successfully");
        }
    }
}
