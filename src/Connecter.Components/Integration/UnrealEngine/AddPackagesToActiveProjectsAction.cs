/*
 * Lets the user unpack a set of asset package files into the content folder of a running Unreal
 * project. The message sender supplies the active projects, and only the successful responses are
 * kept. If there is one project, its content directory is used; otherwise the user picks one in a
 * multi-button dialog. The extractor then writes the package files there, and any exception is
 * logged and shown as an unexpected-error popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Services;


namespace Connecter.Components.Integration.UnrealEngine
{
  internal class AddPackagesToActiveProjectsAction
  {
    readonly IMultiButtonDialog mMultiButtonDialog;
    readonly IPopupNotificationsQueue mPopupNotificationsQueue;
    readonly UnrealIntegrationMessageSender mMessageSender;
    readonly UAssetPackageExtractor mPackageExtractor;
    readonly AddPackagesToActiveProjectsActionParams mParams;
    
    public AddPackagesToActiveProjectsAction(
      IMultiButtonDialog multiButtonDialog, 
      IPopupNotificationsQueue popupNotificationsQueue,
      UnrealIntegrationMessageSender messageSender,
      UAssetPackageExtractor packageExtractor,
      AddPackagesToActiveProjectsActionParams prms)
    {
      mMultiButtonDialog = multiButtonDialog;
      mPopupNotificationsQueue = popupNotificationsQueue;
      mMessageSender = messageSender;
      mPackageExtractor = packageExtractor;
      mParams = prms;
    }

    public async Task ExecuteAsync()
    {
      try
      {
        await AddToProjectsFromSessionsAsync()
          .ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        // Failures from project retrieval, the dialog or extraction all end here, so ExecuteAsync
        // never throws to its caller.
        sybelio.Diagnostics.Log.Error(ex, "Error while unpackaging assets");
          
        mPopupNotificationsQueue.PushUnexpectedErrorOccured();
      }
    }

    async Task AddToProjectsFromSessionsAsync()
    {
      //Retrieve the list of active projects
      var activeProjects = await mMessageSender.GetActiveProjectsAsync()
        .ConfigureAwait(false);
      
      //If there are no active projects notify the user
      if (activeProjects.Count == 0)
      {
        mPopupNotificationsQueue.PushNotification("There are no active projects");
        return;
      }
      
      // This runs only after the empty case, so All cannot be vacuously true. A mix of failed and
      // successful results goes on with the successful ones only.
      if (activeProjects.All(
        r => r.HasFailed))
      {
        this.mPopupNotificationsQueue.PushNotification("Retrieving active project failed");
        return;
      }
      
      // Turned into an array so the Count and First calls in PickContentFolderAsync do not re-run
      // the query.
      var successfulResults = activeProjects
        .Where(r => r.IsSuccessful)
        .Select(r => r.Response)
        .ToArray();
      
      await ExtractToProjectsAsync(successfulResults)
        .ConfigureAwait(false);
    }
    
    async Task ExtractToProjectsAsync(IEnumerable<GetActiveProjectResponse> successfulResults)
    {
      var pickedContentDirectoryPath = await PickContentFolderAsync(successfulResults)
        .ConfigureAwait(false);

      if (pickedContentDirectoryPath.IsNotNullOrEmpty())
      {
        await mPackageExtractor.ExtractAsync(
          pickedContentDirectoryPath,
          mParams.PackageFilePaths)
        .ConfigureAwait(false);
      }
    }
    
    async Task<DirectoryPath> PickContentFolderAsync(
      IEnumerable<GetActiveProjectResponse> activeProjects)
    {
      // Stays null if the dialog closes without a button being pressed, and the caller then skips
      // extraction.
      DirectoryPath result = null;
     
      if (activeProjects.Count() == 1)
      {
        result = activeProjects.First().ProjectContentDirectoryFullPath;
      }
      else
      {
        var options = new MultiButtonDialogOptions("Select project", true);

        foreach (var projectResponse in activeProjects)
        {
          // Each foreach iteration has its own projectResponse, so every button's callback assigns
          // its own project's path.
          options.AddButton(
            $"Project: '{projectResponse.ProjectName}' Engine Version: {projectResponse.EngineVersion}",
            () => result = projectResponse.ProjectContentDirectoryFullPath,
            false);
        }

        await mMultiButtonDialog.ShowDialogAsync(options)
          .ConfigureAwait(false);
      }

      return result;
    }
  }
}
