/*
 * A developer tool that, after a Yes answer to a prompt, deletes every tag yielded by enumerating
 * the root tags container. Run shows a loading dialog and awaits the deletion on a thread-pool
 * task. It then closes the dialog normally, or with an error status if a deletion throws.
 */
using Connecter.Extensibility;
using System.ComponentModel.Composition;
using Connecter.Model;
using System.Threading.Tasks;
using Connecter.Services;
using System.Linq;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Components.TagCleaner
{
  /// <summary>
  /// Removes all tree items.
  /// </summary>
  class TagCleaner : ToolPluginBase
  {
    private readonly ITagsManager mTagsManager;
    private readonly IRootTagsContainer mTagsContainer;
    private readonly IMessageDialog mMessageDialog;
    private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

    [ImportingConstructor]
    public TagCleaner(ITagsManager tagsManger, IRootTagsContainer tagsContainer, IMessageDialog messageDialog, ILoadingDialogPresenterService loadingDialogPresenter)
      : base("(DEV) Tag Cleaner", PluginAvailability.Enabled)
    {
      mTagsManager = tagsManger;
      mTagsContainer = tagsContainer;
      mMessageDialog = messageDialog;
      mLoadingDialogPresenter = loadingDialogPresenter;
    }

    public async override void Run()
    {
      // Only an explicit Yes continues; No, Cancel or any other result leaves everything
      // untouched.
      var result = mMessageDialog.ShowQuestion("Remove all categories?", "Yes", "No", false, "Cancel");
      if (result == MessageDialogResult.Yes)
      {
        // Show loading dialog
        var loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Working...");

        try
        {
          // Remove on background thread
          await RemoveCategoriesAsync();

          loadingDialog.StopLoading();
        }
        catch (System.Exception e)
        {
          Log.Error(e, "Error while removing categories");
          loadingDialog.StopLoading("An error occured while removing categories", LoadingDialogStatusMessage.Error);
        }
      }
    }

    private Task RemoveCategoriesAsync()
    {
      // Tags are deleted one after another, each awaited before the next. The first failing delete
      // stops the loop, leaves the remaining tags in place and surfaces in Run's catch block.
      return Task.Run(async () =>
      {
        // The tags are copied to an array first, so the deletions run over a fixed list and not
        // over the container they change.
        var tags = mTagsContainer.ToArray();
        foreach (var tag in tags)
        {
          await mTagsManager.DeleteTagAsync(tag).ConfigureAwait(false);
        }
      });
    }
  }
}
