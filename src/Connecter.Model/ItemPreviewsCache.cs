/*
 * Keeps preview thumbnails in memory up to a byte budget and evicts the least recently used ones
 * first. Native previews are keyed by their NativeImagePreview object and custom previews by their
 * ID, each in its own concurrent dictionary. A linked list records use order and a running byte
 * total tracks size. Lookups take no instance lock and only reorder the list, while adds,
 * removals, clears and eviction run under mLock.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Threading;
using sybelio.IO;

namespace Connecter.Model
{
    /// <summary>
    /// Carries the item produced by a path change; the private setter fixes it at construction.
    /// </summary>
    public class ChangeItemPathResult
    {
        public BaseItem NewPathItem { get; private set; }

        public ChangeItemPathResult(BaseItem newPathItem)
        {
            this.NewPathItem = newPathItem;
        }
    }

    /// <summary>
    /// MEF shares one instance per container, so all importers use the same cache and budget.
    /// </summary>
    [Export(typeof(IItemPreviewsCache)), PartCreationPolicy(CreationPolicy.Shared)]
    class ItemPreviewsCache : IItemPreviewsCache
    {
        /// <summary>
        /// Budget of 200,000,000 bytes, checked before each add.
        /// </summary>
        const long MaxBlockSizeInBytes = 200000000;

        private readonly ReaderWriterLockSlim mEntriesLock;
        /// <summary>
        /// Use order for eviction: the head is least recently used and the tail most recently used.
        /// </summary>
        private readonly LinkedList<PreviewEntry> mEntries;
        private readonly ConcurrentDictionary<long, PreviewEntry> mPreviewThumbnailsCache;
        private readonly ConcurrentDictionary<NativeImagePreview, PreviewEntry> mNativePreviewThumbnailsCache;
        /// <summary>
        /// Sum of GetSizeInBytes over cached thumbnails, written only under mLock.
        /// </summary>
        private long mSizeInBytes;
        private readonly object mLock = new object();

        public ItemPreviewsCache()
        {
            this.mEntries = new LinkedList<PreviewEntry>();
            this.mEntriesLock = new ReaderWriterLockSlim();
            this.mPreviewThumbnailsCache = new ConcurrentDictionary<long, PreviewEntry>();
            this.mNativePreviewThumbnailsCache = new ConcurrentDictionary<NativeImagePreview, PreviewEntry>();
        }

        /// <summary>
        /// A NativeImagePreview is looked up by itself; any other preview is cast to
        /// ICustomImagePreview and looked up by ID, so a preview of neither kind throws
        /// InvalidCastException.
        /// </summary>
        public bool TryGetThumbnail(IImagePreview preview, out BitmapSource thumbnail)
        {
            NativeImagePreview nativePreview = preview as NativeImagePreview;
            PreviewEntry entry = null;
            if (nativePreview != null)
            {
                this.mNativePreviewThumbnailsCache.TryGetValue(nativePreview, out entry);
            }
            else
            {
                ICustomImagePreview customPreview = (ICustomImagePreview)preview;
                this.mPreviewThumbnailsCache.TryGetValue(customPreview.ID, out entry);
            }
            if (entry == null)
            {
                thumbnail = null;
                return false;
            }
            // A hit counts as a use: moving the entry to the tail means eviction, which takes from
            // the head, reaches it last.
            this.mEntriesLock.DoWrite(() =>
            {
                this.mEntries.Remove(entry);
                this.mEntries.AddLast(entry);
            });
            thumbnail = entry.BitmapSource;
            return true;
        }

        /// <summary>
        /// The whole call runs under mLock, so the added/updated flags and the size arithmetic
        /// belong to this call alone.
        /// </summary>
        public void AddOrUpdateThumbnail(IImagePreview preview, BitmapSource thumbnail)
        {
            lock (this.mLock)
            {
                NativeImagePreview nativePreview = preview as NativeImagePreview;
                long thumbnailSizeInBytes = thumbnail.GetSizeInBytes();
                // Eviction runs before insertion and removes a share by count, not by bytes.
                // Example: a total of 199,900,000 plus a 200,000-byte thumbnail gives 200,100,000,
                // so the oldest 30% go first.
                if (this.mSizeInBytes + thumbnailSizeInBytes > MaxBlockSizeInBytes)
                {
                    this.FreeMemoryUnlocked();
                }

                // The AddOrUpdate delegates set these flags to report which path ran, and the
                // update delegate captures the replaced entry so its list node and size can be
                // taken back out.
                bool added = false;
                bool updated = false;
                PreviewEntry entry = null;
                PreviewEntry oldEntry = null;
                if (nativePreview != null)
                {
                    entry = mNativePreviewThumbnailsCache.AddOrUpdate(nativePreview, (prv) =>
                    {
                        added = true;
                        return PreviewEntry.ForNativePreview(prv, thumbnail);
                    },
                    (prv, e) =>
                    {
                        oldEntry = e;
                        updated = true;
                        return PreviewEntry.ForNativePreview(prv, thumbnail);
                    });
                }
                else
                {
                    ICustomImagePreview customPreview = (ICustomImagePreview)preview;
                    entry = mPreviewThumbnailsCache.AddOrUpdate(customPreview.ID, (prvID) =>
                    {
                        added = true;
                        return PreviewEntry.ForCustomPreview(prvID, thumbnail);
                    },
                    (prvID, e) =>
                    {
                        oldEntry = e;
                        updated = true;
                        return PreviewEntry.ForCustomPreview(prvID, thumbnail);
                    });
                }

                if (added)
                {
                    this.mEntriesLock.DoWrite(() =>
                    {
                        this.mEntries.AddLast(entry);
                    });
                    this.mSizeInBytes += thumbnailSizeInBytes;
                }
                else if (updated)
                {
                    // A replacement swaps the old node for the new one at the tail and adjusts the
                    // total by the difference. For example, a 40,000-byte thumbnail replaced by a
                    // 60,000-byte one raises the total by 20,000.
                    this.mEntriesLock.DoWrite(() =>
                    {
                        this.mEntries.Remove(oldEntry);
                        this.mEntries.AddLast(entry);
                    });
                    long oldThumbnailSizeInBytes = oldEntry.BitmapSource.GetSizeInBytes();
                    this.mSizeInBytes -= oldThumbnailSizeInBytes;
                    this.mSizeInBytes += thumbnailSizeInBytes;
                }
            }
        }

        /// <summary>
        /// Uses the same key rule as TryGetThumbnail. When nothing was cached, entry stays null and
        /// the total is unchanged.
        /// </summary>
        public void RemoveThumbnail(IImagePreview preview)
        {
            lock (this.mLock)
            {
                PreviewEntry entry = null;
                NativeImagePreview nativePreview = preview as NativeImagePreview;
                if (nativePreview != null)
                {
                    this.mNativePreviewThumbnailsCache.TryRemove(nativePreview, out entry);
                }
                else
                {
                    this.mPreviewThumbnailsCache.TryRemove(((ICustomImagePreview)preview).ID, out entry);
                }
                this.mEntriesLock.DoWrite(() =>
                {
                    this.mEntries.Remove(entry);
                });
                if (entry != null)
                {
                    this.mSizeInBytes -= entry.BitmapSource.GetSizeInBytes();
                }
            }
        }

        public void ClearThumbnails()
        {
            lock (this.mLock)
            {
                this.mPreviewThumbnailsCache.Clear();
                this.mNativePreviewThumbnailsCache.Clear();
                this.mEntriesLock.DoWrite(() =>
                {
                    this.mEntries.Clear();
                });
                this.mSizeInBytes = 0;
            }
        }

        /// <summary>
        /// Only AddOrUpdateThumbnail calls this, already holding mLock, so it does not take mLock
        /// itself.
        /// </summary>
        private void FreeMemoryUnlocked()
        {
            // The count truncates: 10 entries evict 3, while 3 entries evict 0 because 0.9 becomes
            // 0. With fewer than 4 entries, nothing is freed.
            int entriesToRemoveCount = (int)(this.mEntries.Count * 0.3);
            // The oldest entries are copied out first so the list is not modified while it is
            // being enumerated.
            var entriesToRemove = this.mEntriesLock.DoRead(() =>
            {
                return this.mEntries.Take(entriesToRemoveCount).ToArray();
            });
            PreviewEntry oldEntry;
            foreach (var entry in entriesToRemove)
            {
                oldEntry = null;
                // A null NativePreview marks an entry made by ForCustomPreview, whose key is
                // CustomPreviewID.
                if (entry.NativePreview != null)
                {
                    this.mNativePreviewThumbnailsCache.TryRemove(entry.NativePreview, out oldEntry);
                    this.mSizeInBytes -= entry.BitmapSource.GetSizeInBytes();
                }
                else
                {
                    this.mPreviewThumbnailsCache.TryRemove(entry.CustomPreviewID, out oldEntry);
                    this.mSizeInBytes -= entry.BitmapSource.GetSizeInBytes();
                }
                this.mEntriesLock.DoWrite(() =>
                {
                    this.mEntries.Remove(entry);
                });
            }
        }

        private string GetInfo()
        {
            return string.Format("Previews count: {0}\nNativePreviews count: {1}\nCacheSize {2}", this.mPreviewThumbnailsCache.Count, this.mNativePreviewThumbnailsCache.Count, FileUtils.GetSizeReadable(this.mSizeInBytes, SuffixMode.Full));
        }

        /// <summary>
        /// One cached thumbnail. Each factory sets exactly one key, leaving the other null or 0.
        /// </summary>
        private class PreviewEntry
        {
            public readonly long CustomPreviewID;
            public readonly NativeImagePreview NativePreview;
            public readonly BitmapSource BitmapSource;

            public static PreviewEntry ForCustomPreview(long customPreviewID, BitmapSource bmp)
            {
                return new PreviewEntry(customPreviewID, bmp);
            }

            public static PreviewEntry ForNativePreview(NativeImagePreview nativePreview, BitmapSource bmp)
            {
                return new PreviewEntry(nativePreview, bmp);
            }

            private PreviewEntry(NativeImagePreview preview, BitmapSource bitmapSource)
            {
                this.NativePreview = preview;
                this.BitmapSource = bitmapSource;
            }

            private PreviewEntry(long customPreviewId, BitmapSource bitmapSource)
            {
                this.CustomPreviewID = customPreviewId;
                this.BitmapSource = bitmapSource;
            }
        }
    }
}
