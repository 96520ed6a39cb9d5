/*
 * Checkable tag command "Apply on Subtags" that flips the apply-on-children part of each selected
 * tag's ShowFilesInSubtags setting. GetStatus shows it checked only when no selected tag has that
 * part off. Execute starts one manager update per tag and collects the failures from all of them
 * together. It then logs each failure on a background task and pushes a single popup whose wording
 * depends on how many tags failed.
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
    class ToggleShowFilesInSubtagsApplyOnChildrenCommand : CheckableTagsContextMenuCommandBase
    {
        private readonly ITagsManager mTagsManager;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;

        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group2;

        public override double OrderingPriority => TagsContextMenuCommandOrdering.ToggleShowFilesInSubtagsApplyOnChildren;

        public override CheckableCommandFlags Flags => CheckableCommandFlags.None;

        [ImportingConstructor]
        public ToggleShowFilesInSubtagsApplyOnChildrenCommand( ITagsManager tagsManager, IPopupNotificationsQueue popupNotificationQueue )
        {
            mTagsManager = tagsManager;
            mPopupNotificationQueue = popupNotificationQueue;
        }

        public override CheckableCommandStatus GetStatus( TagsContextMenuCommandContext ctx )
        {
            return CheckableCommandStatus.Enabled( "Apply on Subtags", IsChecked( ctx ) );
        }

        /// <summary>
        /// Nothing can observe the task of an async void method, so this try/catch is the last
        /// place a failure is handled. An unhandled exception would be raised on the
        /// synchronization context.
        /// </summary>
        public override async void Execute( TagsContextMenuCommandContext ctx )
        {
            try
            {
                var tasks = new List<Task>();
                foreach ( var tag in ctx.TagViews.Select( v => v.Tag ) )
                {
                    // Each tag is toggled from its own value. With A on and B off, the result is A
                    // off and B on, not a common state.
                    var newShowInSubtags = tag.ShowFilesInSubtags.ToggleApplyOnChildren();
                    tasks.Add( mTagsManager.UpdateShowFilesInSubtagsAsync( tag, newShowInSubtags ) );
                }

                // ConfigureAwait(false) lets the error handling below run off the UI thread,
                // including the popup queue call.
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
            // An empty selection has no tag that can fail this test, so it reports checked.
            if ( ctx.TagViews.Any( v => !v.Tag.ShowFilesInSubtags.ApplyOnChildren ) )
                return false;

            return true;
        }
        private void ProcessErrors( TagsContextMenuCommandContext ctx, IEnumerable<Exception> exceptions )
        {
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
            // Compares the failure count with the selection size. Three tags with three failures
            // give the full-failure message; three tags with one failure give the partial one.
            if ( exceptions.Count() == ctx.TagViews.Count() )
                message = "Updating Show files in subtags failed";
            else
                message = "Updating Show files in subtags on some tags failed";

            mPopupNotificationQueue.PushNotificationWithIcon( message, "MessageDialogErrorIconGeometry" );
        }
    }
}
