/*
 * Deletes a set of items, then deletes the custom image preview files of those items that were
 * deleted successfully. ExecuteAsync reads each item's preview paths first and deletes the items.
 * It keeps only the previews of successful deletions that the items manager reports as contained,
 * maps those paths back to items and deletes them the same way. Each deletion passes DoNotAskUser
 * and the recycle-bin flag from the params. Exceptions are logged and swallowed, so the caller
 * never sees a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using Connecter.Model.Items.CopyMoveFiles.Actions;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Model.Items.CopyMoveFiles
{
  internal class DeleteItemsAndPreviewsAction
  {
    #region Member Variables

    #region Injected members


    readonly IItemsManager    mItemsManager;
    readonly IMessageDialog   mMessageDialog;
    readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;

    #endregion


    #region Local members

    readonly DeleteItemsAndPreviewsActionParams  mParams;

    #endregion


    #endregion


    #region Constructor

    public DeleteItemsAndPreviewsAction( IItemsManager        itemsManager,
                                         IMessageDialog       messageDialog,
                                         ILoadingDialogPresenterService loadingDialogPresenterService,
                                         DeleteItemsAndPreviewsActionParams prms )
    {
      mItemsManager           = itemsManager;
      mMessageDialog          = messageDialog;
      mLoadingDialogPresenterService = loadingDialogPresenterService;

      mParams                 = prms;
    }

    #endregion


    #region Public methods

    public async Task ExecuteAsync()
    {
      try
      {
        // Preview paths are collected before anything is deleted, so the list reflects each item
        // as it was when the action started.
        AssetPreviewsData[]  itemPreviewsDataList = mParams.Items.Select(a => new AssetPreviewsData(a,a.GetCustomImagePreviews().Select(p => p.FilePath).ToArray()))
                                                                .ToArray();
        // These results decide which items' previews are deleted next; failed deletions keep their
        // previews.
        IEnumerable<DeleteItemResult>  deleteResults = await DeleteAsync(mParams.Items).ConfigureAwait(continueOnCapturedContext:false);

        List<FilePath> previewFilePathsToDelete = await GetPreviewFilePathsToDeleteAsync(itemPreviewsDataList, deleteResults).ConfigureAwait(continueOnCapturedContext: false);
      
        // The second pass is skipped when no preview qualifies, so no further delete action is
        // created.
        if (previewFilePathsToDelete.Any())
        {
          await DeleteAsync(previewFilePathsToDelete).ConfigureAwait(continueOnCapturedContext: false);
        }
      }
      catch (Exception ex)
      {
        // Logging runs on a thread-pool task and the exception is not rethrown, so ExecuteAsync
        // completes normally even when a step fails.
        System.Threading.Tasks.Task.Run(()=>Log.Error(ex,"Error while deleting item and previews"));
      }
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Pairs an item with its preview paths so the pair can be matched against delete results by
    /// item reference.
    /// </summary>
    private class AssetPreviewsData
    {
      public IBaseItem Item { get; private set; }


      public IEnumerable<FilePath>  PreviewFilePaths { get; private set;}


      public AssetPreviewsData( IBaseItem item, IEnumerable<FilePath> previewFilePaths )
      {
        Item = item;

        PreviewFilePaths = previewFilePaths;
      }
    }


    private async Task<List<FilePath>> GetPreviewFilePathsToDeleteAsync( AssetPreviewsData[]      itemPreviewsDataList,
                                                                         IEnumerable<DeleteItemResult>  deleteItemResults )
    {
      // Matching uses reference equality, so a result counts only if it carries the very instance
      // that was captured. Example: with three items and two successful results, only those two
      // items' previews go on.
      AssetPreviewsData[]  assetPreviewsDataList = itemPreviewsDataList.Where(a => deleteItemResults.Any(r => r.IsSuccessful && object.ReferenceEquals(r.Item,a.Item))).ToArray();
      FilePath[]           previewFilePaths = assetPreviewsDataList.SelectMany(a => a.PreviewFilePaths).ToArray();

      var  previewFilePathsToDelete = new List<FilePath>();

      if ( previewFilePaths.Any() )
      {
        foreach( var previewFilePath in previewFilePaths )
        {
          var  previewPathInfo = await mItemsManager.GetItemPathInfoAsync(previewFilePath).ConfigureAwait(continueOnCapturedContext: false);
          
          // Previews not reported as contained are left in place.
          if ( previewPathInfo.IsContained )
          {
            previewFilePathsToDelete.Add(previewFilePath);
          }
        }
      }

      return previewFilePathsToDelete;
    }


    private async Task<IEnumerable<DeleteItemResult>> DeleteAsync( IEnumerable<IBaseItem> items )
    {
      // Exactly one item uses the single-item action; any other count, including zero, goes to the
      // multi-item action.
      if ( items.Count() == 1 )
      {
        return new[] { await DeleteSingleFileAsync(items.First()).ConfigureAwait(continueOnCapturedContext:false) };
      }

      return await DeleteMultipleFilesAsync(items).ConfigureAwait(continueOnCapturedContext:false);
    }


    /// <summary>
    /// Used for the preview pass: each path is resolved to an item, and a path that resolves to
    /// null is skipped rather than failing the batch.
    /// </summary>
    private async Task<IEnumerable<DeleteFileResult>> DeleteAsync( IEnumerable<FilePath> itemFilePaths )
    {
      var  assets = new List<IBaseItem>();
      
      foreach( var itemFilePath in itemFilePaths )
      {
        IBaseItem  asset = await mItemsManager.GetItemForAsync(itemFilePath).ConfigureAwait(continueOnCapturedContext:false);
        
        if ( asset != null )
        {
          assets.Add(asset);
        }
      }

      IEnumerable<DeleteItemResult> results = await DeleteAsync(assets).ConfigureAwait(continueOnCapturedContext:false);
      
      // Results are converted to file results, although ExecuteAsync does not inspect them.
      return results.Select(r => r.ToDeleteFileResult()).ToArray();
    }


    private async Task<DeleteItemResult> DeleteSingleFileAsync( IBaseItem item )
    {
      // The user is not prompted here, and the recycle-bin choice is taken from this action's
      // params.
      var  action = new DeleteSingleItemAction( mItemsManager, mMessageDialog, new DeleteSingleFileActionParams(item,mParams.MoveToRecycleBin,DeleteItemsActionOptions.DoNotAskUser) );
      
      return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext:false);
    }


    private async Task<IEnumerable<DeleteItemResult>> DeleteMultipleFilesAsync( IEnumerable<IBaseItem> items )
    {
      // Same options as the single-item path, plus the loading dialog service for the batch.
      var  action = new DeleteMultipleItemsAction( mItemsManager, mMessageDialog, mLoadingDialogPresenterService, new DeleteMultipleItemsActionParams(items,mParams.MoveToRecycleBin,DeleteItemsActionOptions.DoNotAskUser) );
      
      return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext:false);
    }

    #endregion
  }
}
