/*
 * Loads thumbnails for a Revit family file and hands them to the family view models given in the
 * parameters. Execute marks every view model as loading and asks the families manager to build the
 * previews. It then either gives each bitmap to the view model with the matching name or logs the
 * failure. All view-model changes go through dispatcher idle callbacks that share one cancellation
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class LoadFamilyTypePreviewThumbnailsAction
    {
        private readonly IDispatcherService mDispatcherService;
        private readonly IRevitFamiliesManager mRevitFamiliesManager;
        private readonly LoadFamilyTypePreviewsThumbnailsActionParams mParams;

        public LoadFamilyTypePreviewThumbnailsAction(IDispatcherService dispatcherService, IRevitFamiliesManager revitFamiliesManager,
                                                     LoadFamilyTypePreviewsThumbnailsActionParams prms)
        {
            mDispatcherService = dispatcherService;
            mRevitFamiliesManager = revitFamiliesManager;
            mParams = prms;
        }

        /// <summary>
        /// This is async void, so callers cannot await it or see its errors. Every exception is
        /// caught here, and the finally block clears the loading flags after success, failure or
        /// cancellation.
        /// </summary>
        public async void Execute()
        {
            try
            {
                await ShowLoadingOnViewModelsAsync().ConfigureAwait(false);
                var generateThumbnaisResult = await mRevitFamiliesManager
                    .GenerateFamilyTypesThumbnailAsync(mParams.Item.FilePath,
                        ServiceMode.Normal, GetCachingOptions(), mParams.Cancellation)
                    .ConfigureAwait(false);
                if (generateThumbnaisResult.IsSuccessful)
                {
                    await AssignThumbnailsAsync(generateThumbnaisResult.Previews).ConfigureAwait(false);
                }
                else if(generateThumbnaisResult.ActionStatus == RevitFileActionStatus.Failed)
                {
                    HandleGeneratingThumbnailsFailed(generateThumbnaisResult);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                // Logging runs on a pool thread so it does not hold up this continuation.
                Task.Run(() => Log.Error(exc, "Error while loading thumbnails"));
            }
            finally
            {
                StopLoadingInViewModels();
            }
        }

       

        private Task ShowLoadingOnViewModelsAsync() => mDispatcherService.OnSystemIdleAsync(() =>
        {
            foreach (var vm in mParams.Families)
            {
                vm.IsLoading = true;
            }
        }, mParams.Cancellation);

        private void StopLoadingInViewModels() => mDispatcherService.OnSystemIdleAsync(() =>
        {
            foreach (var vm in mParams.Families)
            {
                vm.IsLoading = false;
            }
        }, mParams.Cancellation);

        private ServiceCachingOptions GetCachingOptions()
        {
             // True maps to IgnoreCache so previews are regenerated; false passes None.
             return mParams.IgnoreCache ? ServiceCachingOptions.IgnoreCache : ServiceCachingOptions.None;
        }

        private async Task AssignThumbnailsAsync(IEnumerable<FamilyPreviewData> previews)
        {
            foreach (var familyPreviewData in previews)
            {
                // One dispatcher call is made per preview and awaited before the next, so
                // assignments happen in preview order.
                await mDispatcherService.OnSystemIdleAsync(() =>
                {
                    // Matching compares the family name with the preview's type name. The first
                    // match wins, and previews with no match are dropped.
                    var vm = mParams.Families.FirstOrDefault(v => v.FamilyData.Name == familyPreviewData.FamilyTypeName);
                    if (vm != null)
                    {
                        vm.PreviewThumbnail = familyPreviewData.BitmapSource;
                    }
                }, mParams.Cancellation).ConfigureAwait(false);   
            }
        }

        private void HandleGeneratingThumbnailsFailed(GenerateRevitFamilyTypesPreviewsResult generateThumbnaisResult)
        {
            Task.Run(() =>Log.Error("Error while loading thumbnails: {0}", generateThumbnaisResult.Error.Message));
        }
    }
}
