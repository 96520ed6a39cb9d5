/*
 * Reads the saved previews sync progress from an IProgressStorage. When nothing is stored, it
 * returns a new, unsaved progress that starts at 0 and carries the caller's default action.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    using System;
    using System.Threading.Tasks;

    internal static class IProgressStorageExtensions
    {
        public static async Task<PreviewsSyncProgress> GetOrCreateProgressAsync(this IProgressStorage storage, ProgressPreviewsAction defaultActionIfNotFound)
        {
            var savedPreviewsSyncProgress = await storage.GetPreviewsSyncProgressAsync().ConfigureAwait(false);
            return savedPreviewsSyncProgress ?? new PreviewsSyncProgress(0L, defaultActionIfNotFound);
        }

    }

}
