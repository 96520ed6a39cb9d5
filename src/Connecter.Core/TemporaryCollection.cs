/*
 * Holds items that leave the collection by themselves once their store time has passed. Adds and
 * removes are serialized by an async lock and each replaces the immutable array, so a sequence
 * taken from Items is a snapshot that later changes don't alter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Connecter.Threading;

namespace Connecter
{
    public class TemporaryCollection<T>
    {
        public IEnumerable<T> Items { get { return mItems; } }

        private readonly AsyncLock mLock = new AsyncLock();

        public TemporaryCollection()
        {
            mItems = ImmutableArray<T>.Empty;
        }

        public async Task AddAsync(T item, TimeSpan storeTime)
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                mItems = mItems.Add(item);

                // The removal is scheduled rather than awaited, so AddAsync returns as soon as the
                // item is stored.
                Task.Delay(storeTime).WhenDone(
                    () => RemoveAsync(item),
                    TaskScheduler.Default);
            }
        }

        public async Task RemoveAsync(T item)
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
                mItems = mItems.Remove(item);
        }

        // Data:

        private ImmutableArray<T> mItems;
    }
}
