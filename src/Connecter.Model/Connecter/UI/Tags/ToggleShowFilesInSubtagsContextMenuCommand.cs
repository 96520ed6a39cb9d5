/*
 * Checkable tag command "Show Files in Subtags" that toggles the enabled flag of each selected
 * tag's ShowFilesInSubtags setting and hands the new value to the tags manager. Its check mark is
 * set only when every selected tag already has the flag on. Failures from the per-tag updates are
 * gathered after all the tasks finish. Each failure is logged on a thread-pool task, while one
 * popup reports whether all or only some tags failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Connecter.Model;
using Connecter.Model.Tags;

using sybelio.Diagnostics;

namespace Connecter.UI.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ICheckableTagsContextMenuCommand))]
    class ToggleShowFilesInSubtagsContextMenuCommand : CheckableTagsContextMenuCommandBase
    {
        private readonly ITagsManager mTagsManager;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;

        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group2;

        public override double OrderingPriority => TagsContextMenuCommandOrdering.ToggleShowFilesInSubtags;

        [ImportingConstructor]
        public ToggleShowFilesInSubtagsContextMenuCommand( ITagsManager tagsManager, IPopupNotificationsQueue popupNotificationQueue )
        {
            mTagsManager = tagsManager;
            mPopupNotificationQueue = popupNotificationQueue;
        }

        public override CheckableCommandStatus GetStatus( TagsContextMenuCommandContext ctx )
        {
            return CheckableCommandStatus.Enabled( "Show Files in Subtags", IsChecked( ctx ) );
        }

        /// <summary>
        /// The catch covers failures that escape the batch, such as an exception thrown while the
        /// tasks are being built, and reports them with the full-failure message.
        /// </summary>
        public override async void Execute( TagsContextMenuCommandContext ctx )
        {
            try
            {
                var tasks = new List<Task>();
                foreach ( var tag in ctx.TagViews.Select( v => v.Tag ) )
                {
                    // Each tag flips independently, so a mixed selection stays mixed: on/off
                    // becomes off/on.
                    var newShowInSubtags = tag.ShowFilesInSubtags.ToggleIsEnabled();
                    tasks.Add( mTagsManager.UpdateShowFilesInSubtagsAsync( tag, newShowInSubtags ) );
                }

                // The result is treated as the set of update exceptions. When it is empty, nothing
                // more happens.
                var exceptions = await TaskHelper.SafeAwaitTasks( tasks ).ConfigureAwait( false );
                if ( exceptions.Any() ) ProcessErrors( ctx, exceptions );
            }
            catch ( Exception ex )
            {
                Log.Error( ex, "Error while updating ShowFilesInSubtags" );
                mPopupNotificationQueue.PushNotificationWithIcon( "Updating Show files in subtags failed", "MessageDialogErrorIconGeometry" );
            }
        }

        private bool IsChecked( TagsContextMenuCommandContext ctx )
        {
            if ( ctx.TagViews.Any( v => !v.Tag.ShowFilesInSubtags.IsEnabled ) )
                return false;

            return true;
        }
        private void ProcessErrors( TagsContextMenuCommandContext ctx, IEnumerable<Exception> exceptions )
        {
            // Logging is queued on the thread pool and not awaited, so the popup does not wait for
            // it.
            Task.Run( () =>
            {
                foreach ( var exception in exceptions )
                {
                    Log.Error( exception, "Error while updating ShowFilesInSubtags" );
                }
            } );

            NotifyUserForErrors( ctx, exceptions );
        }
        private void NotifyUserForErrors( TagsContextMenuCommandContext ctx, IEnumerable<Exception> exceptions )
        {
            string message;
            // The counts match only when every update failed, for example 2 of 2. One failure out
            // of 2 gives the partial-failure message.
            if ( exceptions.Count() == ctx.TagViews.Count() )
                message = "Updating Show files in subtags failed";
            else
                message = "Updating Show files in subtags on some tags failed";
            
            mPopupNotificationQueue.PushNotificationWithIcon( message, "MessageDialogErrorIconGeometry" );
        }
    }
}
