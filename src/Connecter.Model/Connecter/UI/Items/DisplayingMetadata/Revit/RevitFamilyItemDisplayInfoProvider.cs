/*
 * Fills the Revit family properties panel for one item. RefreshDisplayInfoAsync, reached through
 * RunCoreAsync, fetches family details by file path when the families manager is available, caches
 * them and rebuilds four rows. A RevitVersion change on the item's RevitFileFormatData only
 * rebuilds the rows from the cached details. Both paths hold the same AsyncLock while they build
 * rows, so a version rebuild cannot run in the middle of a fetch that is replacing the cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using sybelio.Diagnostics;

namespace Connecter.UI.Items.DisplayingMetadata.Revit
{
    internal class RevitFamilyItemDisplayInfoProvider : ItemDisplayInfoProviderBase
    {
        private readonly IRevitFamiliesManager mRevitFamiliesManager;
        private readonly IBaseItem mItem;
        /// <summary>
        /// Holds the last successfully fetched details and is kept across refreshes. When the
        /// manager is unavailable or a fetch fails, the old details are reused; an empty instance
        /// is used only when none were ever loaded.
        /// </summary>
        private RevitFamilyDetails mRevitFamilyDetails;
        private readonly AsyncLock mAsyncLock = new AsyncLock();
        private static ItemDisplayInfo mEmptyDisplayInfo = new ItemDisplayInfo(GetWithDefaultValues());

        static IEnumerable<ItemPropertyDisplayInfo> GetWithDefaultValues()
        {
            return new[]
            {
                ItemPropertyDisplayInfo.WithEmptyValue("Revit version"),
                ItemPropertyDisplayInfo.WithEmptyValue("Revit category"),
                ItemPropertyDisplayInfo.WithEmptyValue("Host"),
                ItemPropertyDisplayInfo.WithEmptyValue("Number of types")
            };
        }

        public RevitFamilyItemDisplayInfoProvider(IRevitFamiliesManager revitFamiliesManager, IBaseItem item, CancellationToken cancellation)
            : base(mEmptyDisplayInfo, cancellation)
        {
            mRevitFamiliesManager = revitFamiliesManager;
            mItem = item;
            mItem.FileFormatData.PropertyChanged += OnRevitFileFormatDataPropertyChangedEventHandler;
        }

        protected override async Task RunCoreAsync()
        {
            await RefreshDisplayInfoAsync().ConfigureAwait(false);
        }

        private async Task RefreshDisplayInfoAsync()
        {
            // Waiting for the lock observes mCancellation. A cancellation or failure here escapes
            // to whoever awaits RunCoreAsync.
            using (await mAsyncLock.AcquireLockAsync(mCancellation).ConfigureAwait(false))
            {
                if (mRevitFamiliesManager.IsAvailable)
                {
                    var result = await mRevitFamiliesManager
                        .GetFamilyDetailsAsync(mItem.FilePath, mCancellation)
                        .ConfigureAwait(false);

                    if (result.IsSuccessful)
                    {
                        mRevitFamilyDetails = result.FamilyDetails;
                    }
                }

                // Ensures GetProperties always has an object to read after the first refresh, even
                // if no fetch has succeeded.
                if (mRevitFamilyDetails == null)
                {
                    mRevitFamilyDetails = RevitFamilyDetails.Emtpy();
                }

                DisplayInfo = new ItemDisplayInfo(GetProperties());
            }
        }
        
        private IEnumerable<ItemPropertyDisplayInfo> GetProperties()
        {
            return new[]
            {
                CreateRevitVersionProperty(),
                new ItemPropertyDisplayInfo("Revit category", mRevitFamilyDetails.RevitCategory),
                new ItemPropertyDisplayInfo("Host", mRevitFamilyDetails.Host),
                new ItemPropertyDisplayInfo("Number of types", mRevitFamilyDetails.NumberOfTypes.ToString()),
            };
        }

        /// <summary>
        /// Started from an event handler that does not await it. Cancellation is therefore ignored
        /// here, and any other error is logged instead of escaping.
        /// </summary>
        private async Task HandleRevitVersionChangedAsync()
        {
            try
            {
                using (await mAsyncLock.AcquireLockAsync(mCancellation).ConfigureAwait(false))
                {
                    // Does not fetch again: the version row reads the item's current data, and the
                    // other three rows reuse mRevitFamilyDetails.
                    DisplayInfo = new ItemDisplayInfo(GetProperties());
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while updating revit version");
            }
        }

        private ItemPropertyDisplayInfo CreateRevitVersionProperty()
        {
            // Direct cast: throws InvalidCastException if FileFormatData is not a
            // RevitFileFormatData.
            var revitData = (RevitFileFormatData)mItem.FileFormatData;
            return new ItemPropertyDisplayInfo("Revit version", revitData.RevitVersion);
        }

        private void OnRevitFileFormatDataPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only RevitVersion changes are handled; other format data changes are ignored.
            if (e.PropertyName == nameof(RevitFileFormatData.RevitVersion))
            {
                HandleRevitVersionChangedAsync();
            }
        }

        protected override void OnDispose()
        {
            mItem.FileFormatData.PropertyChanged -= OnRevitFileFormatDataPropertyChangedEventHandler;
        }
    }
}
