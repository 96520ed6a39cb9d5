/*
 * Base for caches that map keys to objects through weak references, so cached objects can still be
 * garbage-collected. Derived classes call the protected Core methods. An entry whose target has
 * been collected is pruned when a lookup or removal reaches it. OnObjectAdded and OnObjectRemoved
 * let subclasses react to changes, and UpdateObjectKey hands a collision with a live entry to
 * HandleObjectKeysOverlap.
 */
using System;
using System.Collections.Generic;

namespace Connecter
{
    public abstract class WeakReferencesCacheBase<TKey, TObject> where TObject : class
    {
        private volatile bool mIsLocked;
        private readonly LockContext mLockContext = new LockContext("WeakReferencesCache");
        private readonly Dictionary<TKey, WeakReference> mObjects;

        protected Dictionary<TKey, WeakReference> Objects
        {
            get { return this.mObjects; }
        }

        public WeakReferencesCacheBase()
        {
            this.mObjects = new Dictionary<TKey, WeakReference>();
        }

        public WeakReferencesCacheBase(IEqualityComparer<TKey> comparer)
        {
            this.mObjects = new Dictionary<TKey, WeakReference>(comparer);
        }

        public IDisposable AcquireLock()
        {
            return new Lock(this.mLockContext, () => this.mIsLocked = true, () => this.mIsLocked = false);
        }

        protected abstract TKey KeySelector(TObject obj);

        protected void AddObjectCore(TObject obj, TKey key)
        {
            // Dictionary.Add throws ArgumentException if the key is already present, even when
            // that entry's target has been collected.
            this.mObjects.Add(key, new WeakReference(obj));

            this.OnObjectAdded(obj);
        }

        protected bool RemoveObjectCore(TKey key)
        {
            WeakReference objectRef = null;
            if (this.Objects.TryGetValue(key, out objectRef))
            {
                // A collected target is removed without calling OnObjectRemoved, since there is no
                // object to pass, but the method still returns true.
                if (objectRef.IsAlive)
                {
                    return this.RemoveObjectCore((TObject)objectRef.Target, key);
                }
                else
                {
                    this.Objects.Remove(key);

                    return true;
                }
            }

            return false;
        }

        protected bool RemoveObjectCore(TObject obj, TKey key)
        {
            if (this.mObjects.Remove(key))
            {
                this.OnObjectRemoved(obj);

                return true;
            }

            return false;
        }

        protected bool ContainsObjectCore(TKey key)
        {
            // Entries whose target has been collected count as present until a lookup or removal
            // prunes them.
            return this.mObjects.ContainsKey(key);
        }

        protected bool TryGetObjectCore(TKey key, out TObject obj)
        {
            obj = null;

            WeakReference objectRef = null;
            if (this.mObjects.TryGetValue(key, out objectRef))
            {
                if (objectRef.IsAlive)
                {
                    obj = (TObject)objectRef.Target;

                    return true;
                }
                else
                {
                    this.mObjects.Remove(key);
                }
            }

            return false;
        }

        protected virtual void OnObjectAdded(TObject obj)
        {
        }

        protected virtual void OnObjectRemoved(TObject obj)
        {
        }


        /// <summary>
        /// The default drops the entry already under the new key, so the moved object wins. An
        /// override that returns true must leave obj2Key free, because UpdateObjectKey then calls
        /// Add with it and Add throws on a duplicate key.
        /// </summary>
        protected virtual bool HandleObjectKeysOverlap(TKey obj1Key, TObject obj1, TKey obj2Key, TObject obj2)
        {
            return this.mObjects.Remove(obj2Key);
        }

        protected bool UpdateObjectKey(TKey oldKey, TKey newKey)
        {
            WeakReference objRef = null;
            if (this.mObjects.TryGetValue(oldKey, out objRef))
            {
                // The entry is removed before liveness is checked, so a collected entry is dropped
                // and the method still returns true without adding anything.
                this.mObjects.Remove(oldKey);

                if (objRef.IsAlive)
                {
                    WeakReference otherObjRef = null;

                    if (this.mObjects.TryGetValue(newKey, out otherObjRef) && otherObjRef.IsAlive)
                    {
                        if (!this.HandleObjectKeysOverlap(oldKey, (TObject)objRef.Target, newKey, (TObject)otherObjRef.Target))
                        {
                            // The old entry was removed above, so it is put back when the overlap
                            // is unresolved.
                            this.mObjects[oldKey] = objRef;
                            return false;    // not resolved
                        }
                    }
                    else
                    {
                        // Clears an entry under newKey whose target has been collected. Example:
                        // when oldKey equals newKey, the lookup above misses because the entry was
                        // just removed, so control lands here and the entry is re-added unchanged.
                        this.mObjects.Remove(newKey);
                    }

                    this.mObjects.Add(newKey, objRef);
                }

                return true;
            }

            return false;
        }
    }
}
