/*
 * Keeps a list of entities in an immutable array and tells listeners about changes through three
 * events. Each load, add, remove or clear builds a new array and swaps it in. Writers take a
 * shared lock and raise their event while still holding it, so a handler finishes before the next
 * write begins. Readers use the current array without locking, so a count or an enumeration works
 * on one unchanging snapshot even while writes go on.
 */
namespace Connecter.Model
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    using sybelio;

    internal class EntitiesContainerBase<TEntity> : IEnumerable<TEntity>
    {
        /// <summary>
        /// Only the writers and the events they raise use this lock.
        /// </summary>
        private readonly object mLock = new object();
        
        /// <summary>
        /// Each writer replaces the whole array. It starts empty, so counting or enumerating before
        /// Load gives zero items.
        /// </summary>
        private ImmutableArray<TEntity> mEntities = ImmutableArray<TEntity>.Empty;

        /// <summary>
        /// Only Load sets this; Clear leaves it true.
        /// </summary>
        public bool AreEntitiesLoaded { get; private set; }

        public int EntitiesCount
        {
            get { return mEntities.Length; }
        }

        public event SingleValueArgsEventHandler<IEnumerable<TEntity>> EntitiesLoaded;

        public event SingleValueArgsEventHandler<IEnumerable<TEntity>> EntitiesAdded;

        public event SingleValueArgsEventHandler<IEnumerable<TEntity>> EntitiesRemoved;

        public void Load(IEnumerable<TEntity> entities)
        {
            lock (mLock)
            {
                // Drops any earlier contents instead of merging the new entities with them.
                mEntities = entities.ToImmutableArray();
                AreEntitiesLoaded = true;

                RaiseEntitiesLoaded();
            }
        }

        public void Add(TEntity entity)
        {
            Add(new[] { entity });
        }

        public void Add(IEnumerable<TEntity> entities)
        {
            lock (mLock)
            {
                mEntities = mEntities.AddRange(entities);

                RaiseEntitiesAdded(entities);
            }
        }

        public void Remove(TEntity entity)
        {
            Remove(new[] { entity });
        }

        public void Remove(IEnumerable<TEntity> entities)
        {
            lock (mLock)
            {
                // RemoveRange removes matching items by default equality and skips any that are
                // absent, but the event below still reports every requested entity.
                mEntities = mEntities.RemoveRange(entities);

                RaiseEntitiesCollections(entities);
            }
        }

        public void Clear()
        {
            lock (mLock)
            {
                // Clearing an empty container raises no event, so two Clear calls in a row notify
                // only once.
                if (mEntities.Any())
                {
                    var entities = mEntities;
                    mEntities = ImmutableArray<TEntity>.Empty;

                    RaiseEntitiesCollections(entities);
                }
            }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return ((IEnumerable<TEntity>)mEntities).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void RaiseEntitiesLoaded()
        {
            if (EntitiesLoaded != null)
            {
                // Handlers receive the newly stored array itself, so they see exactly what was
                // loaded.
                EntitiesLoaded(this, new SingleValueEventArgs<IEnumerable<TEntity>>(mEntities));
            }
        }

        private void RaiseEntitiesAdded(IEnumerable<TEntity> entities)
        {
            if (EntitiesAdded != null)
            {
                EntitiesAdded(this, new SingleValueEventArgs<IEnumerable<TEntity>>(entities));
            }
        }

        private void RaiseEntitiesCollections(IEnumerable<TEntity> entities)
        {
            if (EntitiesRemoved != null)
            {
                EntitiesRemoved(this, new SingleValueEventArgs<IEnumerable<TEntity>>(entities));
            }
        }
    }
}
