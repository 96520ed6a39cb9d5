using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IReadOnlyItemsDataProvider))]
	[Export(typeof(IItemsDataProvider))]
	internal class ItemsDataProvider : ItemsDataProviderBase
	{
        /// <summary>
        /// Set by DeleteItemsAndPreviewsFromRepository and kept until it is called again; it is
        /// never reset after a save.
        /// </summary>
        private IEnumerable<string> mPreviewNamesToDelete;
        
        /// <summary>
        /// The base-class comment below describes the intended order, which rests on the value of
        /// the Items priority constant.
        /// </summary>
        public override double SavingChangesOrderingPriority
        {
            get
            {
                // We want to make sure this is called after any associated attributes or preview entities have been
                // deleted, added or updated in the database.
                return DataProviderSavingChangedOrderingPriorities.Items;
            }
        }
        
        public override void DeleteItemsAndPreviewsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            // Preview rows are removed along with their items, but their image files are only
            // deleted once the changes are saved.
            IEnumerable<PreviewEntity> deletedPreviews = ItemCommandUtils.DeleteItemsFromRepository(this, QueryableSet, repositoryPath, includeSubrepositories);

            // Previews with a null or empty file name have no file on disk and are skipped.
            // ToArray fixes the list of names before the entities change.
            mPreviewNamesToDelete = deletedPreviews.Where(p => !String.IsNullOrEmpty(p.LocalFileNameEnc)).Select(p => p.LocalFileNameEnc).ToArray();
        }
        
        protected override void OnChangesSaved()
        {
            base.OnChangesSaved();
            
            if (mPreviewNamesToDelete != null && mPreviewNamesToDelete.Any())
            {
                // Copied into a local so the background task keeps this list even if the field is
                // replaced by a later call.
                var previewsToDelete = mPreviewNamesToDelete;
                
                // Fire-and-forget: the save does not wait, and deletions can still be running
                // after OnChangesSaved returns.
                Task.Run(() =>
                {
                    var previewDir = GetWorkspace().FullSizePreviewsDirectoryPath;
                
                    // We want to delete it in the background and not force a message box to appear - if we catch any exception we'll only log it at debug level.
                    foreach (var previewName in previewsToDelete)
                    {
                        try
                        {
                            // A file that is already missing does not throw here, because
                            // File.Delete ignores nonexistent paths.
                            System.IO.File.Delete(previewDir.GetFilePath(previewName).FullPath);
                        }
                        catch (Exception ex)
                        {
                            // This is only a debug message.
                            Log.Debug(ex, "Error while deleting preview {0}", previewName);
                        }
                    }
                });
            }
        }
        
        /// <summary>
        /// The cast throws if the current workspace is not a serverless one.
        /// </summary>
        private Connecter.Teamwork.IServerlessTeamworkWorkspace GetWorkspace()
        {
            return (IServerlessTeamworkWorkspace)TeamworkAccessData.Workspace;
        }
	}
}
