/*
 * Acts as one cache store behind four cache-provider contracts. Each file gets a cache item with
 * numbered string attributes in a database reached through a DatabaseTaskFactory, and preview
 * bytes are kept in three separate thumbnail stores. Readers fetch the item for a path through one
 * shared query, then decode the attribute under a fixed key. They return not-cached results when
 * the item, the attribute or its deserialization is missing. Writers run as commands on the same
 * factory: they find or create the item, set the attribute and save. Rename events from MessageBus
 * re-key items so later lookups by the new path still find them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.DataAccess.Cache.Serialization;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.Cache;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using sybelio.IO;

namespace Connecter.DataAccess.Cache
{
    /// <summary>
    /// Exported through MEF with a shared creation policy, so every importer of any of the four
    /// contracts receives the same instance. That one instance holds the same database task factory
    /// and thumbnail stores.
    /// </summary>
    [Export(typeof(ICachedPreviewsDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICachedMaterialsDataProvider))]
    [Export(typeof(ICachedRevitFileInfoDataProvider))]
    [Export(typeof(ICachedFileInfoDataProvider))]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.LayoutRules",
        "SA1500:BracesForMultiLineStatementsMustNotShareLine",
        Justification = "Reviewed. Suppression is OK here.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.LayoutRules",
        "SA1501:StatementMustNotBeOnSingleLine",
        Justification = "Reviewed. Suppression is OK here.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules",
        "SA1401:FieldsMustBePrivate",
        Justification = "Reviewed. Suppression is OK here.")]
    internal class CacheItemsManager :
        ICachedFileInfoDataProvider,
        ICachedPreviewsDataProvider,
        ICachedMaterialsDataProvider,
        ICachedRevitFileInfoDataProvider
    {
        /// <summary>
        /// Passed as the first argument of the DatabaseTaskFactory built in the constructor;
        /// nothing else in this class reads it.
        /// </summary>
        private const int CacheDbThreadsCount = 6;

        /// <summary>
        /// Workspace that was active when the constructor ran. The cache database path and all
        /// three thumbnail database paths are taken from this object, so a later change of the
        /// active workspace does not move this instance to another workspace object.
        /// </summary>
        private readonly IWorkspace mWorkspace;

        /// <summary>
        /// Supplies the storage location string of custom previews. That string is the key under
        /// which their cache previews are both looked up and created, so reads and writes meet on
        /// the same row.
        /// </summary>
        private readonly IItemPreviewImagesDataProvider mItemPreviewImagesDataProvider;

        /// <summary>
        /// Runs every database read of this class through StartQuery and every write through
        /// StartCommand. Each work delegate receives a CacheDatabaseContext produced by the lambda
        /// given in the constructor.
        /// </summary>
        private readonly DatabaseTaskFactory<CacheDatabaseContext> mCacheDbTasksFactory;

        /// <summary>
        /// Thumbnail byte store for CachePreview rows. It is opened on the workspace's thumbnails
        /// database path, apart from the main cache database, so its writes are not part of a
        /// context's SaveChanges.
        /// </summary>
        private readonly CachePreviewsDataProvider mCachePreviewsDataProvider;

        /// <summary>
        /// Holds Revit family type thumbnails keyed by cache item ID. They are read in
        /// GetCachedFamilyTypesThumbnailsAsync and written after save in
        /// UpdateRevitFamilyTypesThumbnailsAsync.
        /// </summary>
        private readonly CachedRevitThumbnailsDataProvider mCachedRevitThumbnailsDataProvider;

        /// <summary>
        /// Holds material preview thumbnails of mat files keyed by file path. They are read,
        /// deleted and added by the mat reader, writer and deleter.
        /// </summary>
        private readonly MatMaterialPreviewThumbnailsDataProvider mMatMaterialPreviewThumbnailsDataProvider;

        /// <summary>
        /// Captures the active workspace once and builds the task factory whose context lambda
        /// opens the cache database. It then creates the three thumbnail stores on their own
        /// workspace paths and subscribes to the item and repository rename events.
        /// </summary>
        [ImportingConstructor]
        public CacheItemsManager(
            ISettingsManager settingsManager,
            IItemPreviewImagesDataProvider itemPreviewImagesDataProvider)
        {
            mWorkspace = settingsManager.ActiveWorkspace;
            mItemPreviewImagesDataProvider = itemPreviewImagesDataProvider;

            // The lambda reads CacheDatabasePath.FullPath each time the factory calls it. A
            // context built this way always points at the cache database of the captured
            // workspace.
            mCacheDbTasksFactory = new DatabaseTaskFactory<CacheDatabaseContext>(
                CacheDbThreadsCount,
                TaskPriority.High,
                () => new CacheDatabaseContext(mWorkspace.CacheDatabasePath.FullPath));
            mCachePreviewsDataProvider = new CachePreviewsDataProvider(mWorkspace.CacheThumbnailsDatabasePath);
            mCachedRevitThumbnailsDataProvider = new CachedRevitThumbnailsDataProvider(
                mWorkspace.CacheRevitThumbnailsDatabasePath);
            mMatMaterialPreviewThumbnailsDataProvider = new MatMaterialPreviewThumbnailsDataProvider(
                mWorkspace.CacheMaterialThumbnailsDatabasePath);

            // Both handlers stay registered for the life of this shared instance. Each rename
            // event queues a re-keying command on the database factory.
            MessageBus.RegisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);
        }

        /// <summary>
        /// Gets the cached <see cref="ICacheItem"/> for file.
        /// </summary>
        /// <param name="filePath">A file path for which to get the cache item.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>
        /// Returns the <see cref="ICacheItem" /> object for the passed file path.
        /// If there is no such object, it returns <see langword="null"/>.
        /// </returns>
        public Task<ICacheItem> GetCacheItemByFilePathAsync(FilePath filePath, CancellationToken cancellation)
        {
            // All public typed readers below use the same core query at high priority. The task's
            // result is null when no item has this file's encoded path.
            return GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation);
        }

        /// <summary>
        /// Gets the C4D file info model.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>Returns the <see cref="C4dCachedFileInfo"/> object for the passed file path.</returns>
        public async Task<C4dCachedFileInfo> GetC4dFileInfoAsync(FilePath filePath, CancellationToken cancellation)
        {
            // Important: We are passing false in the ConfigureAwait call because we want to resume on a threadpool
            //            thread. This is important because we don't want to access the main thread in the
            //            DetByFileFormat call, because on the main thread COM objects don't work.
            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;

            // A missing item gives isValidCacheObject false with an identity built from
            // int.MinValue and DateTime.MinValue. Callers tell this case apart by the false flag,
            // not by the identity.
            if (cachedItem == null)
            {
                var fileIdentity = new FileIdentity(int.MinValue, DateTime.MinValue, null);
                return new C4dCachedFileInfo(
                    isValidCacheObject: false,
                    fileIdentity: fileIdentity,
                    hasCachedRenderer: false,
                    renderer: String.Empty);
            }

            // The token is checked again after the query finished, so a cancellation that arrived
            // while the query ran throws here instead of building a result.
            cancellation.ThrowIfCancellationRequested();
            // The identity is rebuilt from the stored item's size and write time. A caller can
            // compare it with the current file to see whether the cached renderer belongs to the
            // same file version.
            var identity = new FileIdentity(cachedItem.FileSize, cachedItem.LastWriteTime, null);
            // Attribute key 2 holds the renderer string written by UpdateC4dFileInfoAsync.
            // UpdateMaxFileInfoAsync writes the same key for Max files.
            var cacheItemAttribute = cachedItem.ItemAttributes.FirstOrDefault(attr => attr.Attribute == 2);

            if (cacheItemAttribute == null)
            {
                return new C4dCachedFileInfo(isValidCacheObject: true, fileIdentity: identity, hasCachedRenderer: false, renderer: String.Empty);
            }

            // Both found cases are valid results; only the renderer flag and value depend on
            // whether key 2 was present.
            return new C4dCachedFileInfo(isValidCacheObject: true, fileIdentity: identity, hasCachedRenderer: true, renderer: cacheItemAttribute.Value);
        }

        /// <summary>
        /// Gets the 3D Max file info model.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>
        /// Returns the <see cref="MaxCachedFileInfo"/> object for the passed file path.
        /// </returns>
        public async Task<MaxCachedFileInfo> GetMaxFileInfoAsync(FilePath filePath, CancellationToken cancellation)
        {
            // Important: We are passing false in the ConfigureAwait call because we want to resume on a threadpool
            //            thread. This is important because we don't want to access the main thread in the
            //            DetByFileFormat call, because on the main thread COM objects don't work.
            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;

            // A miss returns an invalid result with the same minimum-value identity as the C4D
            // reader and empty version and renderer strings.
            if (cachedItem == null)
            {
                var fileIdentity = new FileIdentity(int.MinValue, DateTime.MinValue, null);
                return new MaxCachedFileInfo(false, fileIdentity, false, false, String.Empty, String.Empty);
            }

            // Checked after the query so a token cancelled during it throws before any attribute
            // is read.
            cancellation.ThrowIfCancellationRequested();
            var identity = new FileIdentity(cachedItem.FileSize, cachedItem.LastWriteTime, null);

            // Key 0 holds the Max version and key 2 the renderer; UpdateMaxFileInfoAsync always
            // writes both together in one save.
            var maxVersionAttribute = cachedItem.ItemAttributes.FirstOrDefault(attr => attr.Attribute == 0);
            var rendererAttribute = cachedItem.ItemAttributes.FirstOrDefault(attr => attr.Attribute == 2);
            // The version attribute decides validity. With it present, the result is valid and the
            // renderer flag follows key 2. For example, version present and renderer absent gives
            // (true, identity, true, false, version, empty).
            if (maxVersionAttribute != null)
            {
                return rendererAttribute != null
                    ? new MaxCachedFileInfo(true, identity, true, true, maxVersionAttribute.Value, rendererAttribute.Value)
                    : new MaxCachedFileInfo(true, identity, true, false, maxVersionAttribute.Value, String.Empty);
            }

            // Without a version attribute the result is marked invalid even though the item exists
            // and the identity is filled in from it.
            return new MaxCachedFileInfo(false, identity, false, false, String.Empty, String.Empty);
        }

        /// <summary>
        /// Gets the mat file materials model.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>
        /// Returns the <see cref="CachedMatFileInfo"/> object for the passed file path,
        /// or <see langword="null"/> if there is no cache item for it.
        /// </returns>
        public async Task<CachedMatFileInfo> GetMatFileInfoAsync(FilePath filePath, CancellationToken cancellation)
        {
            // A miss returns null here rather than a not-cached object, which differs from the
            // other typed readers.
            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;

            if (cachedItem == null)
            {
                return null;
            }

            // Materials default to empty, so an item without key 3 still yields a
            // CachedMatFileInfo carrying the stored identity and no materials.
            var materials = Enumerable.Empty<MaxMaterialInfo>();
            // Material previews are read from their own store by file path before the attribute is
            // checked, then handed to the deserializer so each material can be joined with its
            // preview.
            var materialPreviews = mMatMaterialPreviewThumbnailsDataProvider.GetMaterialsPreviewThumbnails(filePath);

            var cachedMaterialsAttribute = cachedItem.ItemAttributes.FirstOrDefault(i => i.Attribute == 3);
            if (cachedMaterialsAttribute != null)
            {
                // Deserialize takes the key-3 text written by MaterialsSerializer.Serialize in
                // UpdateMatFileInfoAsync, together with the previews loaded above.
                materials = MaterialsSerializer.Deserialize(
                    filePath,
                    materialPreviews,
                    cachedMaterialsAttribute.Value);
            }

            // The returned identity comes from the item's stored size and write time, the values
            // UpdateMatFileInfoAsync copies from the mat file info on each write.
            return new CachedMatFileInfo(
                filePath,
                new FileIdentity(cachedItem.FileSize, cachedItem.LastWriteTime, null),
                materials);
        }

        /// <summary>
        /// Gets the content hash for file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>Returns the <see cref="ContentHashFileInfo"/> object for the passed file path.</returns>
        public async Task<ContentHashFileInfo> GetContentHashFileInfoAsync(
            FilePath filePath,
            CancellationToken cancellation)
        {
            // There are four outcomes. No item gives NonCached. An item without key 4 gives
            // Invalid with the item's identity. A key-4 value that deserializes gives a valid
            // result, and one that fails to deserialize gives NonCached.
            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;
            if (cachedItem == null)
            {
                return ContentHashFileInfo.NonCached;
            }

            cancellation.ThrowIfCancellationRequested();
            // Key 4 holds the serialized Sha256HashDTO written by UpdateContentHashFileInfoAsync.
            var contentHashAttr = cachedItem.ItemAttributes.FirstOrDefault(attr => attr.Attribute == 4);
            if (contentHashAttr == null)
            {
                // No content hash computed.
                var identity = new FileIdentity(cachedItem.FileSize, cachedItem.LastWriteTime, null);
                // Invalid keeps the item's identity, so a caller knows the item exists but a hash
                // has to be computed for it.
                return ContentHashFileInfo.Invalid(identity);
            }

            // Deserialize returns a result object instead of throwing; IsSuccessful tells whether
            // Object can be used.
            var contentHashData = CachedAttributesSerializer.Deserialize<Sha256HashDTO>(contentHashAttr.Value);
            if (contentHashData.IsSuccessful)
            {
                var hashDto = contentHashData.Object;
                // The identity returned is the one stored inside the hash DTO when the hash was
                // written, not the item's own size and write time. A caller can therefore see
                // which file version the hash was computed for.
                return new ContentHashFileInfo(true, hashDto.FileIdentity.ToFileIdentity(), hashDto.Hash);
            }

            // Data can't be deserialized.
            return ContentHashFileInfo.NonCached;
        }

        /// <summary>
        /// Gets the cached information about the Revit file format. The information will
        /// be returned with a new <see cref="Task{TResult}"/> object.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>
        /// Returns the <see cref="CachedFileFormatData"/>.
        /// </returns>
        public async Task<RevitCachedFileInfo<CachedFileFormatData>> GetCachedFileFormatDataAsync(
            FilePath filePath,
            CancellationToken cancellation)
        {
            // The first flag of RevitCachedFileInfo only records whether the item exists. An item
            // without a usable key 0 still returns true paired with
            // CachedFileFormatData.NotCached.
            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;
            if (cachedItem == null)
            {
                return new RevitCachedFileInfo<CachedFileFormatData>(false, CachedFileFormatData.NotCached);
            }

            cancellation.ThrowIfCancellationRequested();
            // Key 0 here is the same key the Max methods use for the version string; which meaning
            // a stored value has depends on which methods handle that file.
            var formatData = GetRevitCachedFileFormatData(cachedItem);
            return new RevitCachedFileInfo<CachedFileFormatData>(true, formatData);
        }

        /// <summary>
        /// Gets the Revit Family file details. The information will
        /// be returned with a new <see cref="Task{TResult}"/> object.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>
        /// Returns the <see cref="RevitCachedFamilyDetails"/>.
        /// </returns>
        public async Task<RevitCachedFileInfo<RevitCachedFamilyDetails>> GetRevitCachedFamilyDetailsAsync(
            FilePath filePath,
            CancellationToken cancellation)
        {
            // A miss returns false with RevitCachedFamilyDetails.NotCached; a hit returns true
            // even if key 2 is missing or fails to deserialize.
            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;
            if (cachedItem == null)
            {
                return new RevitCachedFileInfo<RevitCachedFamilyDetails>(false, RevitCachedFamilyDetails.NotCached);
            }

            cancellation.ThrowIfCancellationRequested();
            // Key 2 is read as serialized family details, the same key the C4D and Max methods use
            // for the renderer.
            var cachedData = GetRevitCachedFamilyDetails(cachedItem);
            return new RevitCachedFileInfo<RevitCachedFamilyDetails>(true, cachedData);
        }

        /// <summary>
        /// Gets the cached revit family types data.
        /// If there is no cache item for the passed file path, the method
        /// returns a not cached result.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>
        /// Returns the <see cref="RevitCachedFileInfo{TData}"/> for the Revit file.
        /// </returns>
        public async Task<RevitCachedFileInfo<RevitCachedFamilyTypesData>> GetRevitCachedFamilyTypesDataAsync(
            FilePath filePath,
            CancellationToken cancellation)
        {
            // Assigned only on the hit path below; the miss path returns its own not-cached object
            // directly.
            RevitCachedFileInfo<RevitCachedFamilyTypesData> result = null;

            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;
            if (cachedItem == null)
            {
                return new RevitCachedFileInfo<RevitCachedFamilyTypesData>(
                    false,
                    RevitCachedFamilyTypesData.NotCached);
            }

            cancellation.ThrowIfCancellationRequested();
            // Key 1 holds the serialized family types data written by
            // UpdateRevitCachedFamilyTypesDataAsync.
            var cachedData = GetRevitCachedFamilyTypesData(cachedItem);
            result = new RevitCachedFileInfo<RevitCachedFamilyTypesData>(true, cachedData);
            return result;
        }

        /// <summary>
        /// Gets the cached cached family types thumbnails.
        /// If there is no cache item for the passed file path, the method
        /// returns a not cached result.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>
        /// Returns the <see cref="RevitCachedFileInfo{TData}"/>.
        /// </returns>
        public async Task<RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData>> GetCachedFamilyTypesThumbnailsAsync(
            FilePath filePath,
            CancellationToken cancellation)
        {
            // Unlike the other Revit readers, no cancellation check follows this query before the
            // thumbnail store is read.
            var cachedItem = await GetCacheItemByFilePathCoreAsync(filePath, TaskPriority.High, cancellation)
                .ConfigureAwait(false) as CacheItem;
            if (cachedItem == null)
            {
                return new RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData>(
                    false,
                    RevitCachedFamilyTypesThumbnailsData.NotCached);
            }

            // The bitmaps come from the Revit thumbnails store keyed by the item's ID. The key-3
            // attribute only supplies the metadata they are combined with.
            var previews = mCachedRevitThumbnailsDataProvider.GetCachedFamilyTypesThumbnails(
                cachedItem.ID);
            // With no stored thumbnails the result is (true, NotCached) and key 3 is not read at
            // all.
            if (previews.Any())
            {
                var convertedPreviews = new List<FamilyPreviewData>();
                foreach (var previewData in previews)
                {
                    // Each stored entry's bytes become a bitmap through
                    // BitmapSourceFactory.FromBytes and are paired with that entry's family type
                    // name.
                    convertedPreviews.Add(
                        new FamilyPreviewData(
                            previewData.FamilyTypeName,
                            BitmapSourceFactory.FromBytes(previewData.Data)));
                }

                // If key 3 is missing or fails to deserialize, the converted bitmaps are dropped
                // and NotCached is returned with the true flag.
                var cachedThumbnailsData = GetRevitCachedThumbnailsData(
                    cachedItem,
                    convertedPreviews);
                return new RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData>(true, cachedThumbnailsData);
            }

            return new RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData>(
                true,
                RevitCachedFamilyTypesThumbnailsData.NotCached);
        }

        /// <summary>
        /// Updates the cached data for c4d file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="identity">The identity.</param>
        /// <param name="renderer">The renderer.</param>
        /// <returns>A task object.</returns>
        public Task UpdateC4dFileInfoAsync(FilePath filePath, FileIdentity identity, string renderer)
        {
            // The command is queued with CancellationToken.None, so the caller cannot cancel the
            // write. The item is loaded with its previews, which the identity-mismatch branch then
            // deletes.
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    CacheItemAttribute rendererAttr = null;
                    var cachedItem = context.GetCacheItem(filePath, includePreviews: true);

                    if (cachedItem != null)
                    {
                        // A stored size or write time that differs from the new identity removes
                        // every attribute of the item, not only the renderer, along with previews
                        // and thumbnails. For example, stored size 100 and new size 120 also
                        // deletes a cached content hash under key 4.
                        if (cachedItem.FileSize != identity.FileSize ||
                            cachedItem.LastWriteTime != identity.LastWriteTime)
                        {
                            // We need to delete everything and just keep the cached item
                            context.DeleteAttributes(cachedItem);
                            // Thumbnails and preview rows go together so the thumbnail store keeps
                            // no bytes for a file version that is no longer cached.
                            DeletePreviewsAndThumbnails(cachedItem, context);
                            cachedItem.FileSize = identity.FileSize;
                            cachedItem.LastWriteTime = identity.LastWriteTime;
                        }
                        else
                        {
                            // We're reusing the cached item
                            rendererAttr = cachedItem.ItemAttributes.FirstOrDefault(
                                attr => attr.Item.FullPathEnc == filePath.FullPathEnc && attr.Attribute == 2);
                        }
                    }
                    else
                    {
                        // A new item gets an empty Hash and the new identity. Since it has no
                        // attributes yet, rendererAttr stays null and is created below.
                        cachedItem = new CacheItem();
                        cachedItem.FullPathEnc = filePath.FullPathEnc;
                        cachedItem.Hash = String.Empty;
                        cachedItem.FileSize = identity.FileSize;
                        cachedItem.LastWriteTime = identity.LastWriteTime;

                        // The cache item is new, no sense to query the db to find
                        // the attributes.
                        context.AddObject(cachedItem);
                    }

                    // rendererAttr is null for a new item and after the mismatch branch cleared
                    // attributes. The attribute is updated in place only when the identity matched
                    // and key 2 already existed.
                    if (rendererAttr == null)
                    {
                        rendererAttr = new CacheItemAttribute();
                        rendererAttr.Attribute = 2;
                        context.AddObject(rendererAttr);
                        rendererAttr.Item = cachedItem;
                    }

                    rendererAttr.Value = renderer;

                    // One SaveChanges commits the new or updated item, the attribute deletions and
                    // the renderer attribute together.
                    context.SaveChanges();
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Updates the cached data for Max file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="identity">The identity.</param>
        /// <param name="maxVersion">The max version.</param>
        /// <param name="renderer">The renderer.</param>
        /// <returns>A task object.</returns>
        public Task UpdateMaxFileInfoAsync(FilePath filePath, FileIdentity identity, string maxVersion, string renderer)
        {
            // Same flow as UpdateC4dFileInfoAsync, extended to two attributes: key 0 for the
            // version and key 2 for the renderer.
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    CacheItemAttribute maxVersionAttr = null;
                    CacheItemAttribute rendererAttr = null;
                    var cachedItem = context.GetCacheItem(filePath, includePreviews: true);

                    if (cachedItem != null)
                    {
                        // On a size or write-time mismatch all attributes are cleared, so both
                        // keys are recreated below from the passed values.
                        if (cachedItem.FileSize != identity.FileSize ||
                            cachedItem.LastWriteTime != identity.LastWriteTime)
                        {
                            // We need to delete everything and just keep the cached item
                            context.DeleteAttributes(cachedItem);
                            DeletePreviewsAndThumbnails(cachedItem, context);
                            cachedItem.FileSize = identity.FileSize;
                            cachedItem.LastWriteTime = identity.LastWriteTime;
                        }
                        else
                        {
                            // We're reusing the cached item
                            maxVersionAttr = cachedItem.ItemAttributes.FirstOrDefault(
                                attr => attr.Item.FullPathEnc == filePath.FullPathEnc && attr.Attribute == 0);
                            rendererAttr = cachedItem.ItemAttributes.FirstOrDefault(
                                attr => attr.Item.FullPathEnc == filePath.FullPathEnc && attr.Attribute == 2);
                        }
                    }
                    else
                    {
                        cachedItem = new CacheItem();
                        cachedItem.FullPathEnc = filePath.FullPathEnc;
                        cachedItem.Hash = String.Empty;
                        cachedItem.FileSize = identity.FileSize;
                        cachedItem.LastWriteTime = identity.LastWriteTime;
                        // A new item has no attributes, so both lookups are skipped and both
                        // attributes are created below.
                        context.AddObject(cachedItem);
                    }

                    // Each key is checked on its own, so an item that already has only one of the
                    // two keys gains the missing one here while the other is reused.
                    if (maxVersionAttr == null)
                    {
                        maxVersionAttr = new CacheItemAttribute();
                        maxVersionAttr.Attribute = 0;
                        context.AddObject(maxVersionAttr);
                        maxVersionAttr.Item = cachedItem;
                    }

                    if (rendererAttr == null)
                    {
                        rendererAttr = new CacheItemAttribute();
                        rendererAttr.Attribute = 2;
                        context.AddObject(rendererAttr);
                        rendererAttr.Item = cachedItem;
                    }

                    maxVersionAttr.Value = maxVersion;
                    rendererAttr.Value = renderer;

                    // Saving once keeps the version and renderer attributes consistent with each
                    // other for this item.
                    context.SaveChanges();
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Updates the content hash file info.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="identity">The identity.</param>
        /// <param name="hash">The hash.</param>
        /// <returns>A task object.</returns>
        public Task UpdateContentHashFileInfoAsync(FilePath filePath, FileIdentity identity, SHA256Hash hash)
        {
            // The hash is packed together with the identity it was computed for into one DTO
            // stored under key 4. The short overload serializes that DTO unchanged.
            var fileSha256Hash = new Sha256HashDTO(hash, FileIdentityDTO.FromFileIdentity(identity));
            return UpdateCachedDataAsync(filePath, fileSha256Hash, 4);
        }

        /// <summary>
        /// Updates the cached file format data.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cachedFileFormatData">The cached Revit file format data.</param>
        /// <returns>A task object.</returns>
        public Task UpdateCachedFileFormatDataAsync(
            FilePath filePath,
            CachedFileFormatData cachedFileFormatData)
        {
            // Format data is converted to CachedFileFormatDataDTO inside the command and stored
            // under key 0.
            return UpdateCachedDataAsync(
                filePath,
                cachedFileFormatData,
                0,
                (data) =>
                {
                    return CachedFileFormatDataDTO.FromFileFormatData(data);
                });
        }

        /// <summary>
        /// Updates the mat cache file info.
        /// </summary>
        /// <param name="matFileInfo">The mat file info.</param>
        /// <returns>A task object.</returns>
        public Task UpdateMatFileInfoAsync(CachedMatFileInfo matFileInfo)
        {
            // Unlike the C4D and Max writers, an existing item is always wiped, whatever its
            // stored identity, and then filled from matFileInfo.
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    var filePath = matFileInfo.FilePath;
                    var fileIdentity = matFileInfo.FileIdentity;

                    CacheItemAttribute materialsAttr = null;
                    CacheItem item = context.GetCacheItem(filePath, includePreviews: true);

                    if (item != null)
                    {
                        // We need to delete everything and just keep the cached item
                        context.DeleteAttributes(item);
                        DeletePreviewsAndThumbnails(item, context);
                        // Material preview thumbnails live in their own store keyed by the mat
                        // file path, so they are removed on top of the item's own previews.
                        mMatMaterialPreviewThumbnailsDataProvider.DeleteMaterialPreviewsForMatFile(matFileInfo.FilePath);

                        // The item row is kept and only its identity replaced, so its ID and path
                        // stay the same across rewrites.
                        item.FileSize = fileIdentity.FileSize;
                        item.LastWriteTime = fileIdentity.LastWriteTime;
                    }
                    else
                    {
                        item = new CacheItem();
                        item.FullPathEnc = filePath.FullPathEnc;
                        item.Hash = String.Empty;
                        item.FileSize = fileIdentity.FileSize;
                        item.LastWriteTime = fileIdentity.LastWriteTime;
                        context.AddObject(item);
                    }

                    // A fresh key-3 attribute is created here; any earlier one was removed by
                    // DeleteAttributes above or never existed on a new item.
                    if (materialsAttr == null)
                    {
                        materialsAttr = new CacheItemAttribute();
                        materialsAttr.Attribute = 3;
                        context.AddObject(materialsAttr);
                        materialsAttr.Item = item;
                    }

                    // Serialized with MaterialsSerializer, the counterpart of the Deserialize call
                    // in GetMatFileInfoAsync.
                    materialsAttr.Value = MaterialsSerializer.Serialize(matFileInfo.Materials);

                    // The material thumbnails are written to their own store before SaveChanges,
                    // so that write is not undone if the database save fails.
                    mMatMaterialPreviewThumbnailsDataProvider.AddMaterialPreviewsThumbnails(matFileInfo);

                    context.SaveChanges();
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Updates the cached revit file details.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="details">The cached revit file details.</param>
        /// <returns>A task object.</returns>
        public Task UpdateRevitCachedFamilyDetailsAsync(FilePath filePath, RevitCachedFamilyDetails details)
        {
            // Family details go under key 2 as RevitCachedFamilyDetailsDTO. The lambda converts
            // the captured details argument, which is the same object passed in as data.
            return UpdateCachedDataAsync(
                filePath,
                details,
                2,
                (data) =>
                {
                    return RevitCachedFamilyDetailsDTO.FromFamilyDetails(details);
                });
        }

        /// <summary>
        /// Updates the revit file family types data.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="cachedFamilyTypesData">The cached family types data.</param>
        /// <returns>A task object.</returns>
        public Task UpdateRevitCachedFamilyTypesDataAsync(
            FilePath filePath,
            RevitCachedFamilyTypesData cachedFamilyTypesData)
        {
            // Family types data is stored under key 1 after conversion to
            // CachedRevitFamilyTypesDataDTO.
            return UpdateCachedDataAsync(
                filePath,
                cachedFamilyTypesData,
                1,
                (data) =>
                {
                    return CachedRevitFamilyTypesDataDTO.FromFamilyData(data);
                });
        }

        /// <summary>
        /// Updates the family types thumbnails.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="thubnailsData">The thubnails data.</param>
        /// <returns>A task object.</returns>
        public Task UpdateRevitFamilyTypesThumbnailsAsync(
            FilePath filePath,
            RevitCachedFamilyTypesThumbnailsData thubnailsData)
        {
            // Stores the thumbnail metadata as a DTO under key 3. The callback then writes the
            // bitmaps to the Revit thumbnails store.
            return UpdateCachedDataAsync(
                filePath,
                thubnailsData,
                3,
                (data) =>
                {
                    return CachedRevitFamilyTypesThumbnailsDTO.FromThumbnailData(data);
                },
                (ctx, cacheItem) =>
                {
                    // Runs after SaveChanges, so the item is already saved when its ID is used as
                    // the thumbnail key; removePrevious is passed as true.
                    mCachedRevitThumbnailsDataProvider.AddFamilyTypeThumbnails(
                        cacheItem.ID,
                        thubnailsData.Previews,
                        removePrevious: true);
                });
        }

        /// <summary>
        /// Updates the cached item full path.
        /// </summary>
        /// <param name="oldItemPath">The old item path.</param>
        /// <param name="newItemPath">The new item path.</param>
        /// <returns>A task object.</returns>
        public Task UpdateCacheItemFullPathAsync(FilePath oldItemPath, FilePath newItemPath)
        {
            // Nothing is changed or saved when no item has the old encoded path.
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    // Matches the exact encoded path only; items under a renamed directory are
                    // handled by UpdateCacheItemsDirectoryAsync.
                    var cacheItem = context.CacheItems.FirstOrDefault(citm => citm.FullPathEnc == oldItemPath.FullPathEnc);
                    if (cacheItem != null)
                    {
                        // If an item already exists at the new path, the renamed one is deleted
                        // instead of re-keyed. One path never maps to two items, and the entry
                        // already at the new path is kept.
                        bool sameItemExists = context.CacheItems.Any(citm => citm.FullPathEnc == newItemPath.FullPathEnc);
                        if (!sameItemExists)
                        {
                            cacheItem.FullPathEnc = newItemPath.FullPathEnc;
                        }
                        else
                        {
                            context.DeleteObject(cacheItem);
                        }

                        context.SaveChanges();
                    }
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Updates the cache items directory.
        /// </summary>
        /// <param name="oldDirectoryPath">The old directory path.</param>
        /// <param name="newDirectoryPath">The new directory path.</param>
        /// <returns>A task object.</returns>
        public Task UpdateCacheItemsDirectoryAsync(DirectoryPath oldDirectoryPath, DirectoryPath newDirectoryPath)
        {
            // Rewrites the path of every item stored under the old directory in one command and
            // one save.
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    // Matches by prefix of the encoded path and loads the matches into memory so
                    // their paths can be rewritten one by one.
                    var cacheItems = context.CacheItems.Where(citm =>
                        citm.FullPathEnc.StartsWith(oldDirectoryPath.FullPathEnc)).ToList();

                    if (cacheItems.Count > 0)
                    {
                        // Encoded paths already under the new directory are gathered into a set,
                        // so each collision test needs no further query.
                        var existingItemsFullPaths = context.CacheItems.Where(i => i.FullPathEnc.StartsWith(newDirectoryPath.FullPathEnc)).ToHashSet(i => i.FullPathEnc);
                        // With nothing under the new directory, every matched item is moved.
                        // Otherwise only items whose new path is free move, and colliding items
                        // keep their old path, unlike the single-file rename, which deletes them.
                        if (existingItemsFullPaths.Count == 0)
                        {
                            foreach (var cachedItem in cacheItems)
                            {
                                // relPath is what remains after cutting off as many characters as
                                // the old prefix has. For example, a 10-character prefix and an
                                // 18-character item path leave the last 8 characters, which
                                // Path.Combine joins to the new directory before the result is
                                // encoded again.
                                var relPath = cachedItem.FullPathEnc.Substring(oldDirectoryPath.FullPathEnc.Length);
                                var newPath = FileSystemPathEncoder.EncodeFilePath(Path.Combine(newDirectoryPath.FullPathEnc, relPath));
                                cachedItem.FullPathEnc = newPath;
                            }
                        }
                        else
                        {
                            foreach (var cachedItem in cacheItems)
                            {
                                var relPath = cachedItem.FullPathEnc.Substring(oldDirectoryPath.FullPathEnc.Length);
                                var newPath = FileSystemPathEncoder.EncodeFilePath(Path.Combine(newDirectoryPath.FullPathEnc, relPath));
                                // Skipping a colliding item leaves it under the old directory path
                                // rather than overwriting the entry that already owns the new
                                // path.
                                if (!existingItemsFullPaths.Contains(newPath))
                                {
                                    cachedItem.FullPathEnc = newPath;
                                }
                            }
                        }

                        // Saved only when at least one item matched the old directory.
                        context.SaveChanges();
                    }
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Deletes the cached mat data for the given file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A task object.</returns>
        public Task DeleteMatFileInfoAsync(FilePath filePath)
        {
            // Removes everything kept for the file: attributes, previews and their thumbnails, the
            // mat material previews, and finally the item row itself.
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    var cacheItem = context.GetCacheItem(filePath, includePreviews: true);

                    if (cacheItem != null)
                    {
                        context.DeleteAttributes(cacheItem);
                        DeletePreviewsAndThumbnails(cacheItem, context);
                        mMatMaterialPreviewThumbnailsDataProvider.DeleteMaterialPreviewsForMatFile(filePath);

                        // The item is deleted only after its dependent rows and thumbnails were
                        // removed above; all of it is committed by the following SaveChanges.
                        context.DeleteObject(cacheItem);

                        context.SaveChanges();
                    }
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Will create a cache item object and associate it with a specified preview.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="identity">The file identity.</param>
        /// <param name="previewSize">The ´size of the preview.</param>
        /// <param name="previewData">The thumbnail data.</param>
        /// <returns>
        /// Returns a task for the operation.
        /// </returns>
        public async Task<ICacheItem> CreateCacheItemAsync(
            FilePath filePath,
            FileIdentity identity,
            Size previewSize,
            byte[] previewData)
        {
            // Set inside the command and read after the await, so the returned item is the one the
            // command found or created.
            ICacheItem result = null;

            await mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    // Attributes and previews are loaded eagerly so Previews.Count reflects the
                    // stored previews of an existing item.
                    var items = context.CacheItems.Include("ItemAttributes").Include("Previews");
                    CacheItem cachedItem = items.FirstOrDefault(i => i.FullPathEnc == filePath.FullPathEnc);
                    bool itemChanged = false;
                    // A new item takes the caller's identity. An existing one keeps its stored
                    // size and write time even if they differ from the passed identity.
                    if (cachedItem == null)
                    {
                        cachedItem = new CacheItem(filePath.FullPathEnc)
                        {
                            FileSize = identity.FileSize,
                            LastWriteTime = identity.LastWriteTime,
                        };
                        context.AddObject(cachedItem);
                        itemChanged = true;
                    }

                    // Only one preview per item is used: a preview row is added only when none
                    // exists, and the thumbnail always goes to the first one.
                    if (cachedItem.Previews.Count == 0)
                    {
                        var preview = new CachePreview() { Width = previewSize.Width, Height = previewSize.Height };
                        cachedItem.Previews.Add(preview);
                        itemChanged = true;
                    }

                    // The thumbnail is written to the separate store on every call, even when the
                    // item and its previews already existed.
                    mCachePreviewsDataProvider.AddOrUpdateCachePreviewThumbnailToDB(
                        cachedItem.Previews.First(),
                        previewData);

                    // SaveChanges runs only when an item or preview row was added, since otherwise
                    // only the thumbnail store changed.
                    if (itemChanged)
                    {
                        context.SaveChanges();
                    }

                    result = cachedItem;
                },
                cancellation: CancellationToken.None);

            return result;
        }

        /// <summary>
        /// Determines whether there is a cached image for the file with the provided file path.
        /// </summary>
        /// <param name="filePath">The file path; never <see langword="null"/>.</param>
        /// <param name="cancellation">A cancellation token; never <see langword="null"/>.</param>
        /// <returns>A task whose result tells whether a cached preview exists.</returns>
        public Task<bool> HasCachePreviewForFileWithPath(FilePath filePath, CancellationToken cancellation)
        {
            // Runs as a query with the caller's token at high priority, unlike the writers, which
            // all pass CancellationToken.None.
            return mCacheDbTasksFactory.StartQuery<bool>(
                work: (context) =>
                {
                    return context.HasCachePreviewForFilrWithPath(filePath);
                },
                cancellation: cancellation,
                priority: TaskPriority.High);
        }

        /// <summary>
        /// Adds a preview to an existing cache item.
        /// </summary>
        /// <param name="iCacheItem">The cache item.</param>
        /// <param name="previewSize">Size of the preview.</param>
        /// <param name="previewData">The preview data.</param>
        /// <returns>A task object.</returns>
        public Task AddPreviewToCacheItemAsync(ICacheItem iCacheItem, Size previewSize, byte[] previewData)
        {
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    // The cast throws InvalidCastException for an ICacheItem that is not a
                    // CacheItem. Attaching makes this context track the item, so a preview added
                    // to it is saved with it.
                    var cacheItem = (CacheItem)iCacheItem;
                    context.AttachObject(cacheItem);

                    // Same one-preview rule as CreateCacheItemAsync: the first preview is reused
                    // and a new one is created only when the list is empty.
                    if (cacheItem.Previews.Count == 0)
                    {
                        var preview = new CachePreview() { Width = previewSize.Width, Height = previewSize.Height };
                        cacheItem.Previews.Add(preview);
                    }

                    mCachePreviewsDataProvider.AddOrUpdateCachePreviewThumbnailToDB(
                        cacheItem.Previews.First(),
                        previewData);

                    // Unlike CreateCacheItemAsync, changes are saved on every call, even when no
                    // preview was added.
                    context.SaveChanges();
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Gets the preview bitmap from cache or <see langword="null"/>.
        /// </summary>
        /// <param name="preview">The preview.</param>
        /// <param name="cancellation">A cancellation token.</param>
        /// <returns>A task object.</returns>
        public Task<byte[]> GetImagePreviewThumbnailAsync(IImagePreview preview, CancellationToken cancellation)
        {
            // Dispatches on the preview's runtime type. Cache previews read their thumbnail by
            // row, native previews by the file's encoded path, and anything else goes down the
            // custom-preview path.
            var cachePreview = preview as CachePreview;
            if (cachePreview != null)
            {
                // A zero ID on the preview or on its item returns a completed null task without
                // touching the thumbnail store.
                if (cachePreview.ID == 0 || cachePreview.Item.ID == 0)
                {
                    return Task.FromResult<byte[]>(null);
                }

                return mCachePreviewsDataProvider.GetCacheImagePreviewThumbnailAsync(cachePreview, cancellation);
            }

            var nativePreview = preview as NativeImagePreview;
            if (nativePreview != null)
            {
                return GetNativeImagePreviewThumbnailAsyncCore(nativePreview, cancellation);
            }

            var customPreview = preview as CustomImagePreview;
            return GetCustomImagePreviewThumbnailAsyncCore(customPreview, cancellation);
        }

        /// <summary>
        /// Updates the preview thumbnail.
        /// </summary>
        /// <param name="preview">The preview.</param>
        /// <param name="fileIdentity">The file identity.</param>
        /// <param name="previewSize">Size of the preview.</param>
        /// <param name="previewData">The preview data.</param>
        /// <returns>A task object.</returns>
        public Task UpdateImagePreviewThumbnailAsync(IImagePreview preview, FileIdentity fileIdentity, Size previewSize, byte[] previewData)
        {
            // Updates the single cached preview of an item, replacing the item's cached data when
            // its identity changed, then syncs the caller's preview with what was saved.
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    // The preview to update is either the passed CachePreview itself, or one found
                    // or created in this context by the native file's encoded path or the custom
                    // preview's storage location.
                    CachePreview cachePreview;
                    var existingCachePreview = preview as CachePreview;
                    if (existingCachePreview == null)
                    {
                        var nativePreview = preview as NativeImagePreview;
                        if (nativePreview != null)
                        {
                            cachePreview = context.GetOrCreateCachePreviewFor(nativePreview.FilePath.FullPathEnc);
                        }
                        else
                        {
                            cachePreview = GetOrCreateCachePreviewFor((CustomImagePreview)preview, context);
                        }
                    }
                    else
                    {
                        cachePreview = existingCachePreview;
                    }

                    // Size.Empty keeps the current size; any other size overwrites width and
                    // height on the resolved preview.
                    if (previewSize != Size.Empty)
                    {
                        cachePreview.Width = previewSize.Width;
                        cachePreview.Height = previewSize.Height;
                    }

                    var cacheItem = cachePreview.Item;
                    // A null identity leaves the item's size and write time as they are, so the
                    // comparison below only sees a change when a new identity was passed.
                    if (fileIdentity != null)
                    {
                        cacheItem.FileSize = fileIdentity.FileSize;
                        cacheItem.LastWriteTime = fileIdentity.LastWriteTime;
                    }

                    // The item is loaded again by path in this context, with previews and
                    // attributes, so the changes below are made on an entity this context tracks.
                    var tmp = context.CacheItems.Include("Previews").Include("ItemAttributes");
                    var updatedCacheItem = tmp.FirstOrDefault(item => item.FullPathEnc == cacheItem.FullPathEnc);

                    // With no stored item for the path, the result of cacheItem.Clone() is added,
                    // so the object reachable from the caller's preview is not inserted into this
                    // context.
                    if (updatedCacheItem == null)
                    {
                        updatedCacheItem = cacheItem.Clone();
                        context.AddObject(updatedCacheItem);
                    }
                    else
                    {
                        // A stored item whose size or write time differs from cacheItem, which may
                        // just have received the new identity, loses its attributes, preview
                        // thumbnails and preview rows before taking that identity.
                        if (updatedCacheItem.FileSize != cacheItem.FileSize ||
                            updatedCacheItem.LastWriteTime != cacheItem.LastWriteTime)
                        {
                            context.DeleteAttributes(updatedCacheItem);
                            mCachePreviewsDataProvider.DeleteCacheItemPreviewsThumbnails(updatedCacheItem, context);
                            context.DeletePreviews(updatedCacheItem);

                            updatedCacheItem.FileSize = cacheItem.FileSize;
                            updatedCacheItem.LastWriteTime = cacheItem.LastWriteTime;
                        }
                    }

                    var currentPreview = updatedCacheItem.Previews.FirstOrDefault();
                    // Null previewData sets ShouldSkipPreview and writes no thumbnail; an existing
                    // preview row, if any, stays.
                    if (previewData == null)
                    {
                        updatedCacheItem.ShouldSkipPreview = true;
                    }
                    else
                    {
                        if (currentPreview == null)
                        {
                            currentPreview = new CachePreview();
                            context.AddObject(currentPreview);
                            updatedCacheItem.Previews.Add(currentPreview);
                        }

                        // The saved preview takes its size from the passed preview's Width and
                        // Height, not from previewSize.
                        currentPreview.Width = preview.Width;
                        currentPreview.Height = preview.Height;

                        mCachePreviewsDataProvider.AddOrUpdateCachePreviewThumbnailToDB(currentPreview, previewData);
                    }

                    context.SaveChanges();

                    // After the save, the item and preview are detached from this context before
                    // being linked to the caller's preview, so this context no longer tracks them.
                    context.DetachObject(updatedCacheItem);
                    if (currentPreview != null)
                    {
                        context.DetachObject(currentPreview);
                    }

                    // The caller's preview now refers to the item as saved in this command.
                    cachePreview.Item = updatedCacheItem;

                    // Sync the changes in the origial cache item.
                    if (currentPreview != null)
                    {
                        cachePreview.SyncWith(currentPreview);
                    }
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Deletes the cached thumbnails for extensions asynchronous.
        /// </summary>
        /// <param name="extensions">The extensions.</param>
        /// <returns>A task object.</returns>
        public Task DeleteCachedThumbnailsForExtensionsAsync(IEnumerable<FileExtension> extensions)
        {
            // The loop runs inside Task.Run. Each extension gets its own command, awaited before
            // the next starts, so one extension's deletions are saved before the next is queried.
            return Task.Run(async () =>
            {
                foreach (var extension in extensions)
                {
                    await mCacheDbTasksFactory.StartCommand(
                        work: (ctx) =>
                        {
                            // Matches by the end of the encoded path. Only the thumbnail store
                            // call is made per item; the items and their attributes are left in
                            // place.
                            var items = ctx.CacheItems.Where(i => i.FullPathEnc.EndsWith(extension.Value));
                            foreach (var item in items)
                            {
                                mCachePreviewsDataProvider.DeleteCacheItemPreviewsThumbnails(item, ctx);
                            }

                            ctx.SaveChanges();
                        },
                        cancellation: CancellationToken.None).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Overload for data that is already its own DTO: it forwards with an identity conversion,
        /// so the data is serialized as is.
        /// </summary>
        private Task UpdateCachedDataAsync<TData>(
            FilePath filePath,
            TData data,
            int attributeKey,
            Action<CacheDatabaseContext, CacheItem> onChangesSaved = null)
        {
            return UpdateCachedDataAsync(
                filePath,
                data,
                attributeKey,
                (d) => d,
                onChangesSaved);
        }

        /// <summary>
        /// Shared attribute writer. It finds or creates the item for the path, finds or creates the
        /// attribute under attributeKey, stores the serialized DTO, saves, and then runs
        /// onChangesSaved.
        /// </summary>
        private Task UpdateCachedDataAsync<TData>(
            FilePath filePath,
            TData data,
            int attributeKey,
            Func<TData, object> convertToDTOAction,
            Action<CacheDatabaseContext, CacheItem> onChangesSaved = null)
        {
            return mCacheDbTasksFactory.StartCommand(
                work: (context) =>
                {
                    CacheItemAttribute attribute = null;
                    // Previews are not loaded, and the item's stored size and write time are not
                    // compared or changed on this path.
                    CacheItem cacheItem = context.GetCacheItem(filePath, includePreviews: false);

                    // Load the possibly cached item
                    if (cacheItem != null)
                    {
                        // Update the cached item
                        attribute = cacheItem.ItemAttributes.FirstOrDefault(
                            attr => attr.Item.FullPathEnc == filePath.FullPathEnc && attr.Attribute == attributeKey);
                    }
                    else
                    {
                        // A new item gets only its path and an empty Hash; its size and write time
                        // keep the values the CacheItem constructor leaves.
                        cacheItem = new CacheItem();
                        cacheItem.FullPathEnc = filePath.FullPathEnc;
                        cacheItem.Hash = String.Empty;

                        context.AddObject(cacheItem);
                    }

                    // For a new item this is always true. For an existing one it is true only when
                    // no attribute under attributeKey was stored yet.
                    if (attribute == null)
                    {
                        attribute = new CacheItemAttribute();
                        attribute.Attribute = attributeKey;
                        context.AddObject(attribute);
                        attribute.Item = cacheItem;
                    }

                    // The conversion runs inside the command on the data captured when the public
                    // method was called.
                    var cachedObjectDTO = convertToDTOAction.Invoke(data);
                    // CachedAttributesSerializer.Serialize produces the text that the Get helpers
                    // read back with CachedAttributesSerializer.Deserialize for the same DTO type.
                    attribute.Value = CachedAttributesSerializer.Serialize(cachedObjectDTO);

                    context.SaveChanges();
                    // The callback runs after SaveChanges, so it works with the saved item.
                    // UpdateRevitFamilyTypesThumbnailsAsync uses it to write thumbnails keyed by
                    // cacheItem.ID.
                    if (onChangesSaved != null)
                    {
                        onChangesSaved.Invoke(context, cacheItem);
                    }
                },
                cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Returns NotCached both when key 0 is absent and when its value fails to deserialize, so
        /// the caller cannot tell the two cases apart.
        /// </summary>
        private CachedFileFormatData GetRevitCachedFileFormatData(CacheItem cacheItem)
        {
            var cachedAttribute = cacheItem.ItemAttributes.FirstOrDefault(a => a.Attribute == 0);
            if (cachedAttribute == null)
            {
                return CachedFileFormatData.NotCached;
            }

            CachedAttributeDeserializeResult<CachedFileFormatDataDTO> deserializedData = CachedAttributesSerializer.Deserialize<CachedFileFormatDataDTO>(cachedAttribute.Value);
            if (deserializedData.IsSuccessful)
            {
                return deserializedData.Object.ToCachedFileFormatData();
            }

            return CachedFileFormatData.NotCached;
        }

        /// <summary>
        /// Same pattern for key 1: a missing attribute or a failed deserialization both give
        /// RevitCachedFamilyTypesData.NotCached.
        /// </summary>
        private RevitCachedFamilyTypesData GetRevitCachedFamilyTypesData(CacheItem cacheItem)
        {
            var cachedFamilyTypesAttribute = cacheItem.ItemAttributes.FirstOrDefault(a => a.Attribute == 1);
            if (cachedFamilyTypesAttribute == null)
            {
                return RevitCachedFamilyTypesData.NotCached;
            }

            CachedAttributeDeserializeResult<CachedRevitFamilyTypesDataDTO> deserializedData =
                CachedAttributesSerializer.Deserialize<CachedRevitFamilyTypesDataDTO>(
                cachedFamilyTypesAttribute.Value);
            if (deserializedData.IsSuccessful)
            {
                // At this point there is info on the data we have cached.
                return deserializedData.Object.ToFamilyTypesData();
            }

            return RevitCachedFamilyTypesData.NotCached;
        }

        /// <summary>
        /// Same pattern for key 2, decoding RevitCachedFamilyDetailsDTO and falling back to
        /// NotCached.
        /// </summary>
        private RevitCachedFamilyDetails GetRevitCachedFamilyDetails(CacheItem cacheItem)
        {
            var cachedFamilyDetailsAttribute = cacheItem.ItemAttributes.FirstOrDefault(a => a.Attribute == 2);
            if (cachedFamilyDetailsAttribute == null)
            {
                return RevitCachedFamilyDetails.NotCached;
            }

            CachedAttributeDeserializeResult<RevitCachedFamilyDetailsDTO> deserializedData =
                CachedAttributesSerializer.Deserialize<RevitCachedFamilyDetailsDTO>(
                cachedFamilyDetailsAttribute.Value);
            if (deserializedData.IsSuccessful)
            {
                // At this point there is info on the data we have cached.
                return deserializedData.Object.ToFamilyDetails();
            }

            return RevitCachedFamilyDetails.NotCached;
        }

        /// <summary>
        /// Decodes the key-3 metadata and joins it with bitmaps already loaded from the Revit
        /// thumbnails store; without usable metadata the bitmaps are not returned.
        /// </summary>
        private RevitCachedFamilyTypesThumbnailsData GetRevitCachedThumbnailsData(
            CacheItem cacheItem,
            IEnumerable<FamilyPreviewData> previews)
        {
            var cachedThumbnailsAttribute = cacheItem.ItemAttributes.FirstOrDefault(a => a.Attribute == 3);
            if (cachedThumbnailsAttribute == null)
            {
                return RevitCachedFamilyTypesThumbnailsData.NotCached;
            }

            var deserializedData = CachedAttributesSerializer.Deserialize<CachedRevitFamilyTypesThumbnailsDTO>(
                cachedThumbnailsAttribute.Value);
            if (deserializedData.IsSuccessful)
            {
                // At this point there is info on the data we have cached.
                return deserializedData.Object.ToFamilyTypesThumbnailsData(previews);
            }

            return RevitCachedFamilyTypesThumbnailsData.NotCached;
        }

        /// <summary>
        /// The storage location from mItemPreviewImagesDataProvider is the lookup key. It is the
        /// same key GetOrCreateCachePreviewFor uses when writing, so reads find what
        /// UpdateImagePreviewThumbnailAsync stored.
        /// </summary>
        private async Task<byte[]> GetCustomImagePreviewThumbnailAsyncCore(
            CustomImagePreview prv,
            CancellationToken cancellation)
        {
            var storageLocation = mItemPreviewImagesDataProvider.GetStorageLocation(prv);
            long cachePreviewId = await GetPreviewThumbnailIDAsync(storageLocation, cancellation).ConfigureAwait(false);
            // A preview ID of zero returns null without reading the thumbnail store.
            if (cachePreviewId == 0)
            {
                return null;
            }

            return await mCachePreviewsDataProvider
                .GetCachePreviewThumbnailAsync(cachePreviewId, cancellation).ConfigureAwait(false);
        }

        /// <summary>
        /// Native previews are looked up by the source file's encoded path, the same key
        /// GetOrCreateCachePreviewFor receives for them in UpdateImagePreviewThumbnailAsync.
        /// </summary>
        private async Task<byte[]> GetNativeImagePreviewThumbnailAsyncCore(
            NativeImagePreview nativePreview,
            CancellationToken cancellation)
        {
            var cachePreviewId = await GetPreviewThumbnailIDAsync(
                nativePreview.FilePath.FullPathEnc,
                cancellation).ConfigureAwait(false);

            if (cachePreviewId == 0)
            {
                return null;
            }

            return await mCachePreviewsDataProvider
                .GetCachePreviewThumbnailAsync(cachePreviewId, cancellation).ConfigureAwait(false);
        }

        /// <summary>
        /// All typed readers share this query. Previews are not loaded, and the entity is returned
        /// as ICacheItem, which the readers cast back with as CacheItem.
        /// </summary>
        private Task<ICacheItem> GetCacheItemByFilePathCoreAsync(
            FilePath filePath,
            TaskPriority priority,
            CancellationToken cancellation)
        {
            return mCacheDbTasksFactory.StartQuery<ICacheItem>(
                work: (context) =>
                {
                    // Load the possibly cached item
                    return context.GetCacheItem(filePath, includePreviews: false);
                },
                cancellation: cancellation,
                priority: priority);
        }

        /// <summary>
        /// Runs at high priority with the caller's token; a zero result leads both thumbnail
        /// readers to return null.
        /// </summary>
        private Task<long> GetPreviewThumbnailIDAsync(string fileFullPathEnc, CancellationToken cancellation)
        {
            return mCacheDbTasksFactory.StartQuery<long>(
                work: (context) =>
                {
                    return context.GetPreviewThumbnailID(fileFullPathEnc);
                },
                cancellation: cancellation,
                priority: TaskPriority.High);
        }

        /// <summary>
        /// Thumbnails are removed from the previews store first, while the item's preview rows
        /// still exist, and then the rows are removed through the context. Every caller calls
        /// SaveChanges afterwards.
        /// </summary>
        private void DeletePreviewsAndThumbnails(CacheItem item, CacheDatabaseContext context)
        {
            mCachePreviewsDataProvider.DeleteCacheItemPreviewsThumbnails(item, context);
            context.DeletePreviewsForItem(item);
        }

        /// <summary>
        /// Resolves the custom preview's storage location and lets the context find or create the
        /// cache preview under it, matching the key used by
        /// GetCustomImagePreviewThumbnailAsyncCore.
        /// </summary>
        private CachePreview GetOrCreateCachePreviewFor(CustomImagePreview preview, CacheDatabaseContext context)
        {
            var storageLocation = mItemPreviewImagesDataProvider.GetStorageLocation(preview);
            return context.GetOrCreateCachePreviewFor(storageLocation);
        }

        /// <summary>
        /// The returned task is not awaited, so the handler returns as soon as the command is
        /// queued on the factory.
        /// </summary>
        private void OnItemFullPathChangedDomainEventHandler(ItemFullPathChanged evnt)
        {
            // Regardless of the type of the item, the full path has been changed so update the database.
            var oldItemPath = evnt.OldItemPath;
            var updateTask = UpdateCacheItemFullPathAsync(oldItemPath, evnt.Item.FilePath);
        }

        /// <summary>
        /// Re-keys every item under the repository's old directory to its new directory; as above,
        /// the task is queued and not awaited.
        /// </summary>
        private void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
        {
            var updateTask = UpdateCacheItemsDirectoryAsync(evnt.OldRepositoryPath, evnt.Repository.DirectoryPath);
        }
    }
}
