/*
 * Matches local entities with their web counterparts by a key, so callers can find entities
 * missing on the web, web objects missing locally, and matched pairs whose properties differ. The
 * constructor seeds one pair per entity, then attaches each web object to the pair with the same
 * key or to a new web-only pair. Add and Remove later change the set of pairs by entity key.
 * Subclasses supply the key and ID selectors and the property comparison used by
 * GetPairsWithChagnes.
 */
namespace Connecter.Model.WebProducts.DC.Utility
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    internal abstract class EntityWebObjectPairCollectionBase<TEntity, TWebObject, TKey> : IEnumerable<Pair<TEntity, TWebObject>>
        where TEntity : class
    {
        /// <summary>
        /// One pair per distinct key; a pair may hold only an entity, only a web object, or both.
        /// </summary>
        internal readonly Dictionary<TKey, Pair<TEntity, TWebObject>> mPairs;

        internal readonly Func<TEntity, TKey> mEntityKeySelector;

        internal readonly Func<TWebObject, TKey> mWebObjectKeySelector;

        internal readonly Func<TEntity, long> mEntityIdSelector;

        /// <summary>
        /// Snapshot array, so callers may keep it while the dictionary changes.
        /// </summary>
        protected IEnumerable<Pair<TEntity, TWebObject>> Pairs
        {
            get
            {
                return mPairs.Select(p => p.Value).ToArray();
            }
        }

        protected abstract bool HasChangesInProperties(TEntity tEntity, TWebObject tWebObject);

        public IEnumerable<TEntity> Entities
        {
            get
            {
                return mPairs.Values.Where(v => v.Entity != null).Select(v => v.Entity).ToArray();
            }
        }

        public IEnumerable<TWebObject> WebObjects
        {
            get
            {
                return mPairs.Values.Where(v => v.WebObject != null).Select(v => v.WebObject).ToArray();
            }
        }

        protected EntityWebObjectPairCollectionBase(
            IEnumerable<TEntity> entities, 
            IEnumerable<TWebObject> webObjects,
            Func<TEntity, TKey> entityKeySelector,
            Func<TWebObject, TKey> webObjectKeySelector,
            Func<TEntity, long> entityIdSelector)
        {
            this.mEntityIdSelector = entityIdSelector;
            this.mEntityKeySelector = entityKeySelector;
            this.mWebObjectKeySelector = webObjectKeySelector;
            // ToDictionary throws ArgumentException if two entities produce the same key, so
            // entity keys must be unique.
            this.mPairs = entities.Select(e => new Pair<TEntity, TWebObject>(e)).ToDictionary(c => entityKeySelector(c.Entity));

            Pair<TEntity, TWebObject> pair;
            // If two web objects share a key, the later one replaces the earlier in that pair's
            // WebObject.
            foreach (var item in webObjects)
            {
                pair = null;
                var key = webObjectKeySelector(item);

                if (!mPairs.TryGetValue(key, out pair))
                {
                    pair = new Pair<TEntity, TWebObject>();
                    this.mPairs.Add(key, pair);
                }

                pair.WebObject = item;
            }
        }

        /// <summary>
        /// Scans every pair with an entity and returns the first whose ID selector equals entityID,
        /// or null. This ID can differ from the dictionary key, as with categories.
        /// </summary>
        public TEntity GetEntity(long entityID)
        {
            var pair = this.mPairs.Values.Where(c => c.Entity != null).FirstOrDefault(c => mEntityIdSelector(c.Entity) == entityID);
            if (pair != null && pair.Entity != null)
            {
                return pair.Entity;
            }

            return null;
        }

        /// <summary>
        /// An entity whose key already exists replaces that pair's Entity and keeps its web object;
        /// otherwise it starts an entity-only pair.
        /// </summary>
        public void Add(IEnumerable<TEntity> entities)
        {
            Pair<TEntity, TWebObject> pair;
            foreach (var item in entities)
            {
                pair = null;
                var key = this.mEntityKeySelector(item);

                if (!this.mPairs.TryGetValue(key, out pair))
                {
                    pair = new Pair<TEntity, TWebObject>();
                    this.mPairs.Add(key, pair);
                }

                pair.Entity = item;
            }
        }

        /// <summary>
        /// Removes the whole pair, including any matched web object; keys not present are ignored.
        /// </summary>
        public void Remove(IEnumerable<TEntity> entities)
        {
            foreach (var item in entities)
            {
                this.mPairs.Remove(this.mEntityKeySelector(item));
            }
        }

        /// <summary>
        /// Only pairs with both sides are compared; one-sided pairs never appear in this result.
        /// </summary>
        public virtual IEnumerable<Pair<TEntity, TWebObject>> GetPairsWithChagnes()
        {
            return this.Pairs.Where(p => p.HasEntity && p.HasWebObject && this.HasChangesInProperties(p.Entity, p.WebObject)).ToArray();
        }

        /// <summary>
        /// Enumerates the live dictionary values, so calling Add or Remove during the loop throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<Pair<TEntity, TWebObject>> GetEnumerator()
        {
            return this.mPairs.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
