/*
 * Starts a preview-matching run: each call records a feature use with Analytics, then builds a new
 * ItemPreviewsMatchAction from the injected services and the caller's directories, settings and
 * progress, and returns that action's ExecuteAsync task.
 */
using Connecter.IO;
using Connecter.Tools;
using sybelio.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Model.Tools
{
    [Export(typeof(IItemPreviewsMatcher))]
    [PartCreationPolicy(CreationPolicy.Shared)] // Enforce single root instance.
    internal class ItemsPreviewsMatcher : IItemPreviewsMatcher
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
       
        [ImportingConstructor]
        public ItemsPreviewsMatcher(IFileSystem fileSystem, IItemsManager itemsManager, IItemPreviewsManager previewsManager)
        {
            this.mFileSystem= fileSystem;
            this.mItemsManager= itemsManager;
            this.mItemPreviewsManager= previewsManager;
        }

        /// <summary>
        /// Returns the action's task without awaiting it, so completion and exceptions come through
        /// that task; the action is local to each call, so nothing is kept here between runs.
        /// </summary>
        public Task MatchPreviewsAsync(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings settings, IPreviewsMatchProgress progress)
        {
            Analytics.TrackFeature(Analytics.Features.Files_AutoAssignPreviews);

            var action= new ItemPreviewsMatchAction(this.mFileSystem, settings, this.mItemPreviewsManager, this.mItemsManager, directories, progress);

            return action.ExecuteAsync();
        }
    }
}
