/*
 * Keeps in-memory caches of bitmaps in numbered blocks, one block per ID, each with its own byte
 * limit and lock. AllocateBlock returns the existing block for an ID or creates one, and
 * DeallocateBlock disposes a block and drops it from the table. NullBlock never stores anything,
 * so callers can use it where no caching is wanted. When adding a bitmap would pass a block's
 * limit, about 30 percent of its entries are evicted first.
 */
using Connecter;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
   [Export(typeof(IWebProductPreviewsCache))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   internal class WebProductsPreviewsCache : IWebProductPreviewsCache
   {
      private readonly Dictionary<int, IBitmapCacheBlock> mBlocks;
      private readonly IBitmapCacheBlock mNullBlock;

      public WebProductsPreviewsCache()
      {
         mNullBlock = new NullBitmapCacheBlock();
         mBlocks = new Dictionary<int, IBitmapCacheBlock>();
      }

      public IBitmapCacheBlock NullBlock
      {
         get { return mNullBlock; }
      }

      public IBitmapCacheBlock AllocateBlock(int blockID)
      {
         IBitmapCacheBlock block = null;
         // Locking the table makes the check and add atomic, so concurrent calls with the same ID
         // get the same block.
         lock (mBlocks)
         {
            if (!mBlocks.TryGetValue(blockID, out block))
            {
               // Each new block may hold 200,000,000 bytes of bitmaps, as measured by
               // GetSizeInBytes.
               long blockMaxSize = 200000000;
               block = new BitmapCacheBlock(blockID, blockMaxSize);
               mBlocks.Add(blockID, block);
            }
         }
         return block;
      }

      public void DeallocateBlock(IBitmapCacheBlock block)
      {
         lock (mBlocks)
         {
            // Only real blocks are disposed and removed; passing NullBlock or any other
            // IBitmapCacheBlock does nothing.
            BitmapCacheBlock bcb = block as BitmapCacheBlock;
            if (bcb != null)
            {
               bcb.Dispose();
               mBlocks.Remove(bcb.ID);
            }
         }
      }

      #region BitmapCacheBlock
      private sealed class BitmapCacheBlock : IBitmapCacheBlock
      {
         private bool mIsDisposed = false;

         private readonly long mMaxBlockSizeInBytes;
         private readonly Dictionary<long, BitmapSource> mBitmaps;
         private readonly object mLock = new object();

         public int ID { get; private set; }

         public BitmapCacheBlock(int id, long maxBlockSizeInBytes)
         {
            ID = id;
            mMaxBlockSizeInBytes = maxBlockSizeInBytes;
            mBitmaps = new Dictionary<long, BitmapSource>();
         }

         /// <summary>
         /// Running total of GetSizeInBytes for bitmaps added, less those removed or evicted; Add
         /// compares it with mMaxBlockSizeInBytes.
         /// </summary>
         private long mSizeInBytes = 0;

         public void Add(long key, BitmapSource bmp)
         {
            lock (mLock)
            {
               if (mIsDisposed) throw new Exception("cannot add bitmap to BitmapCacheBlock. The object is disposed");

               long bmpSize = bmp.GetSizeInBytes();
               // Eviction runs once, and the new bitmap is added afterwards even if the total
               // still exceeds the limit.
               if (mSizeInBytes + bmpSize > mMaxBlockSizeInBytes)
               {
                  FreeMemory();
               }

               mSizeInBytes += bmpSize;
               // Removing first turns Add into a replace for an existing key, since Dictionary.Add
               // throws on a duplicate.
               mBitmaps.Remove(key);
               mBitmaps.Add(key, bmp);
            }
         }

         public void Remove(long key)
         {
            lock (mLock)
            {
               BitmapSource bitmapToRemove = null;
               if (mBitmaps.TryGetValue(key, out bitmapToRemove))
               {
                  mBitmaps.Remove(key);
                  long removedSize = bitmapToRemove.GetSizeInBytes();
                  mSizeInBytes -= removedSize;
               }
            }
         }

         public bool TryGet(long key, out BitmapSource bmp)
         {
            bool result = false;
            lock (mLock)
            {
               // TryGet and Add throw after Dispose, while Remove and Clear still run.
               if (mIsDisposed) throw new Exception("Cannot get bitmap from BitmapCacheBlock. The object is disposed");
               result = mBitmaps.TryGetValue(key, out bmp);
            }
            return result;
         }

         public void Clear()
         {
            lock (mLock)
            {
               mBitmaps.Clear();
               mSizeInBytes = 0;
            }
         }

         public void Dispose()
         {
            lock (mLock)
            {
               if (mIsDisposed)
               {
                  return;
               }

               // A second Dispose returns early because of this flag.
               mIsDisposed = true;
               mBitmaps.Clear();
            }
         }

         private void FreeMemory()
         {
            // The cast truncates, so 10 bitmaps remove 3, but 1 to 3 bitmaps remove none and such
            // a block is never trimmed.
            int removeCount = (int)(mBitmaps.Count * 0.3);
            // Entries are taken in the dictionary's enumeration order and copied with ToArray,
            // because removing from a Dictionary while enumerating it throws.
            var itemsToRemove = mBitmaps.Take(removeCount).ToArray();
            foreach (var item in itemsToRemove)
            {
               long itemKey = item.Key;
               BitmapSource itemValue = item.Value;
               if (mBitmaps.Remove(itemKey))
               {
                  mSizeInBytes -= itemValue.GetSizeInBytes();
               }
            }
         }
      }
      #endregion

      #region NullBitmapCacheBlock
      private sealed class NullBitmapCacheBlock : IBitmapCacheBlock
      {
         public void Add(long key, BitmapSource bmp)
         {
            //no add
         }

         public void Remove(long key)
         {
            //nothing to remove.
         }

         public bool TryGet(long key, out BitmapSource bmp)
         {
            bmp = null;
            return false;
         }

         public void Clear()
         {
            //nothing to clear.
         }
      }
      #endregion
   }

   internal class WebProductsPreviewsCacheIDs
   {
      /// <summary>
      /// Fixed block ID for use with AllocateBlock.
      /// </summary>
      public static readonly int WebProductThumbnails = 1;
   }
}
