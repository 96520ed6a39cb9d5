/*
 * Moves a repository to a folder the user picks, or offers to merge with or navigate to that
 * folder when it is already added. ExecuteAsync wraps the whole run in OnActionStarted and
 * OnActionFinished on the progress sink, and wraps the repository-specific work in
 * OnActionStartedOn and OnActionFinishedOn, after a permission check. RelocateRepositoryAsync
 * checks that the chosen path is non-empty, supported and present on disk, with each rejection
 * shown to the user in a dialog, before calling the repositories manager. The repository and
 * progress sink come from the params object passed in at construction.
 */
using System;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Messaging;
using Connecter.UI;

namespace Connecter.Model.Repositories.ApplicationServices
{
  internal class RelocateRepositoryAction
  {
    private readonly IMessageDialog mMessageDialog;
    private readonly IMessageMediator mMessageMediator;
    private readonly IPermissionsManager mPermissionsManager;
    private readonly IRepositoriesManager mRepositoriesManager;
    private readonly IFolderBrowserDialog mFolderBrowserDialog;
    private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

    /// <summary>
    /// Holds the repository being moved and the progress sink that is told when the action starts
    /// and ends.
    /// </summary>
    private readonly RelocateRepositoryActionParams mParams;

    public RelocateRepositoryAction(
      IMessageDialog messageDialog,
      IMessageMediator messageMediator,
      IPermissionsManager permissionsManager,
      IRepositoriesManager repositoriesManager,
      IFolderBrowserDialog folderBrowserDialog,
      ILoadingDialogPresenterService loadingDialogPresenter,
      RelocateRepositoryActionParams prms)
    {
      mMessageDialog = messageDialog;
      mMessageMediator = messageMediator;
      mPermissionsManager = permissionsManager;
      mRepositoriesManager = repositoriesManager;
      mFolderBrowserDialog = folderBrowserDialog;
      mLoadingDialogPresenter = loadingDialogPresenter;

      mParams = prms;
    }

    public async Task ExecuteAsync()
    {
      try
      {
        // Paired with OnActionFinished in the outer finally, so the sink hears both ends even if
        // the folder dialog or the relocation throws.
        mParams.Progress.OnActionStarted();

        var newRepositoryPath = await AskUserForFolderAsync();

        if (HasPermissions())
        {
          // The per-repository start is reported only once permission is granted, and the inner
          // finally ensures the matching OnActionFinishedOn.
          mParams.Progress.OnActionStartedOn(mParams.Repository);

          try
          {
            await RelocateRepositoryAsync(newRepositoryPath);
          }
          finally
          {
            mParams.Progress.OnActionFinishedOn(mParams.Repository);
          }
        }
        else
        {
          await mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
        }
      }
      catch (Exception e)
      {
        mMessageDialog.ShowErrorAsync(e, "Could not locate folder.\nSomething went very wrong ...");
      }
      finally
      {
        mParams.Progress.OnActionFinished();
      }
    }

    private bool HasPermissions()
    {
      return mPermissionsManager.HasPermissionsFor(RepositoryPermissions.RelocateRepository);
    }

    private async Task RelocateRepositoryAsync(DirectoryPath newRepositoryPath)
    {
      // An empty choice, such as a cancelled folder dialog, ends the method with no message and no
      // loading dialog.
      if (!newRepositoryPath.IsNullOrEmpty() && VerifyPathIsSupported(newRepositoryPath))
      {
        // The loading dialog covers the path lookup and the relocation or merge, and the finally
        // below stops it on every branch.
        var loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Relocating folder...", false);

        try
        {
          var targetPathInfo = await mRepositoriesManager.GetPathInfoAsync(newRepositoryPath);

          // VerifyPathExistsInFS shows its own error, so a missing folder needs no further
          // handling here.
          if (VerifyPathExistsInFS(targetPathInfo))
          {
            // A target that is already added is never relocated onto; the user chooses between
            // merging and going to it instead.
            if (targetPathInfo.IsContained)
            {
              await PathAlreadyContainedAsync(newRepositoryPath, targetPathInfo.IsRootRepository);
            }
            else
            {
              var result =
                await mRepositoriesManager.RelocateRepositoryAsync(mParams.Repository, newRepositoryPath);

              // Only failure is reported; a successful relocation shows no message here.
              if (result.HasFailed)
              {
                await mMessageDialog.ShowErrorAsync("Could not locate folder.\nSomething went very wrong ...");
              }
            }
          }
        }
        finally
        {
          loadingDialog.StopLoadingAsync();
        }
      }
    }

    private Task<DirectoryPath> AskUserForFolderAsync()
    {
      return mFolderBrowserDialog.BrowseForFolderAsync("Select folder’s new location");
    }

    private bool VerifyPathIsSupported(DirectoryPath newRepositoryPath)
    {
      // The manager judges support from the full path string.
      if (!mRepositoriesManager.IsPathSupported(newRepositoryPath.FullPath))
      {
        mMessageDialog.ShowError("This folder is not supported", "OK");

        return false;
      }

      return true;
    }

    private bool VerifyPathExistsInFS(PathInfo targetPathInfo)
    {
      if (!targetPathInfo.ExistsInFS)
      {
        mMessageDialog.ShowError("This folder doesn't exist", "OK");

        return false;
      }

      return true;
    }

    private async Task PathAlreadyContainedAsync(DirectoryPath newRepositoryPath, bool isRoot)
    {
      // isRoot changes only the wording; both cases ask the same question with the same choices.
      var message = isRoot ?
        "This folder is already added to Connecter as a Root folder" :
        "This folder is already added to Connecter";

      var result = mMessageDialog.ShowQuestion(message, "Merge folder", "Go to folder", true, "Cancel");

      // Yes merges the current repository into the one at the path, No navigates to it, and any
      // other result, such as cancel, changes nothing.
      if (result == MessageDialogResult.Yes)
      {
        var mergeResult = await mRepositoriesManager.MergeRepositoriesAsync(mParams.Repository, newRepositoryPath);

        if (mergeResult.HasFailed)
        {
          ProcessFailure(mergeResult);
        }
      }
      else if (result == MessageDialogResult.No)
      {
        // The UI is asked to expand and select the existing folder rather than changing any
        // repository.
        var expandAndSelectMessage = new Connecter.UI.ExpandAndSelectFolderMessage(newRepositoryPath, true);

        mMessageMediator.SendMessage(expandAndSelectMessage);
      }
    }

    private void ProcessFailure(MergeRepositoriesResult result)
    {
      // The manager's own error text is used when present; otherwise the generic failure message
      // is shown.
      if (result.ErrorMessage != null)
      {
        mMessageDialog.ShowErrorAsync(result.ErrorMessage);
      }
      else
        mMessageDialog.ShowErrorAsync("Could not locate folder.\nSomething went very wrong ...");
    }
  }
}
