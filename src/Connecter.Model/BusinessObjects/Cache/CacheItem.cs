/*
 * Represents one cached file entry identified by FullPathEnc, with its size, write time and two
 * hash strings, and owns lists of attributes and previews. Equality and hashing use only
 * FullPathEnc, compared ordinally and ignoring case. The child lists are FixupCollection instances
 * whose CollectionChanged handlers set or clear each child's Item. The children's Item setters add
 * or remove themselves here, so the two-way link stays in step whichever side is changed.
 */
using System;
using System.Collections.Generic;
using Connecter.DataAccess;

namespace Connecter.Model.BusinessObjects.Cache
{
    public class CacheItem : IEquatable<CacheItem>, ICacheItem
    {
        private long _iD;
        private string _fullPathEnc;
        private DateTime _lastWriteTime;
        private long _fileSize;
        private string _hash;
        private string _hash2;
        private IList<CacheItemAttribute> _itemAttributes;
        private IList<CachePreview> _previews;
        public bool ShouldSkipPreview { get;set;}



        #region CacheItem Additional

        public CacheItem()
        {
            // Hash starts as an empty string rather than null, while Hash2 is left null.
            Hash = string.Empty;
        }

        public CacheItem(string fullPathEnc) : this()
        {
            this.FullPathEnc = fullPathEnc;
        }

        /// <summary>
        /// Copies only the path, Hash, FileSize and LastWriteTime. ID, Hash2, ShouldSkipPreview and
        /// both child lists stay at their defaults, so the copy has no attributes or previews. It
        /// still equals the original, because the path matches.
        /// </summary>
        public CacheItem Clone()
        {
			return new CacheItem()
			{
				FullPathEnc = FullPathEnc,
				Hash = Hash,
				FileSize = FileSize,
				LastWriteTime = LastWriteTime
			};
		}

		public bool Equals(CacheItem other)
        {
			if (other == null) { return false; }

			if (ReferenceEquals(this, other)) { return true; }

			return EqualsCore(other);
		}

		protected bool EqualsCore(CacheItem other)
		{
			// Paths "Docs/A.txt" and "docs/a.txt" are equal. Two items whose FullPathEnc are both
			// null are also equal, because string.Equals treats two nulls as equal.
			return string.Equals(FullPathEnc, other.FullPathEnc, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CacheItem);
		}

		public override int GetHashCode()
		{
			// Uses the same ordinal ignore-case comparer as EqualsCore, so items that are equal by
			// path hash alike, and a null path hashes to 0. Changing FullPathEnc changes the hash,
			// so it must stay fixed while the item is a key in a hashed collection.
			return FullPathEnc == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(FullPathEnc);
		}

		public override string ToString()
        {
            return string.Format("CacheItem - FullPathEnc:{0}", FullPathEnc);
        }

		#endregion CacheItem Additional


		
        #region ICacheItem Properties

        public virtual long ID
        {
            get { return _iD; }
            set
            {
                if (_iD == value)
                {
                    return;
                }
                _iD = value;
            }
        }
        public virtual string FullPathEnc
        {
            get { return _fullPathEnc; }
            set
            {
                if (_fullPathEnc == value)
                {
                    return;
                }
                _fullPathEnc = value;
            }
        }
        public virtual DateTime LastWriteTime
        {
            get { return _lastWriteTime; }
            set
            {
                if (_lastWriteTime == value)
                {
                    return;
                }
                _lastWriteTime = value;
            }
        }
        public virtual long FileSize
        {
            get { return _fileSize; }
            set
            {
                if (_fileSize == value)
                {
                    return;
                }
                _fileSize = value;
            }
        }
        public virtual string Hash
        {
            get { return _hash; }
            set
            {
                if (_hash == value)
                {
                    return;
                }
                _hash = value;
            }
        }
        public virtual string Hash2
        {
            get { return _hash2; }
            set
            {
                if (_hash2 == value)
                {
                    return;
                }
                _hash2 = value;
            }
        }

        #endregion ICacheItem Properties

        #region ICacheItem Associations

        public virtual IList<CacheItemAttribute> ItemAttributes
        {
            get
            {
                // The collection is created on first read, already wired to FixupItemAttributes,
                // so the getter never returns null, even after null has been assigned.
                if (_itemAttributes == null)
                {
                    var newCollection = new FixupCollection<CacheItemAttribute>();
                    newCollection.CollectionChanged += FixupItemAttributes;
                    _itemAttributes = newCollection;
                }
                return _itemAttributes;
            }
            set
            {
                // Assigning the same instance does nothing. Otherwise the old FixupCollection is
                // unhooked, so it stops rewriting back-references to this item. Only a
                // FixupCollection gets hooked; any other IList is stored as is, and adding to it
                // leaves each attribute's Item untouched. Items already in the new list are not
                // fixed up by the assignment.
                if (!ReferenceEquals(_itemAttributes, value))
                {
                    var previousValue = _itemAttributes as FixupCollection<CacheItemAttribute>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupItemAttributes;
                    }
                    _itemAttributes = value;
                    var newValue = value as FixupCollection<CacheItemAttribute>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupItemAttributes;
                    }
                }
            }
        }
        public virtual IList<CachePreview> Previews
        {
            get
            {
                if (_previews == null)
                {
                    var newCollection = new FixupCollection<CachePreview>();
                    newCollection.CollectionChanged += FixupPreviews;
                    _previews = newCollection;
                }
                return _previews;
            }
            set
            {
                if (!ReferenceEquals(_previews, value))
                {
                    var previousValue = _previews as FixupCollection<CachePreview>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupPreviews;
                    }
                    _previews = value;
                    var newValue = value as FixupCollection<CachePreview>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupPreviews;
                    }
                }
            }
        }

        #endregion ICacheItem Associations

        /// <summary>
        /// Runs after the list has changed. Each added attribute gets Item set to this; its setter
        /// calls FixupItem, which finds the attribute already in the list and stops. A removed
        /// attribute is detached only if it still points here, so one already moved to another item
        /// keeps its new owner. Clear on a FixupCollection removes items one by one, so clearing
        /// detaches each attribute.
        /// </summary>
        private void FixupItemAttributes(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (CacheItemAttribute item in e.NewItems)
                {
                    item.Item = this;
                }
            }
            if (e.OldItems != null)
            {
                foreach (CacheItemAttribute item in e.OldItems)
                {
                    if (ReferenceEquals(item.Item, this))
                    {
                        item.Item = null;
                    }
                }
            }
        }


        /// <summary>
        /// Same steps as FixupItemAttributes, applied to previews. Ownership is checked with
        /// ReferenceEquals, so a preview owned by a different CacheItem that has the same path is
        /// left alone.
        /// </summary>
        private void FixupPreviews(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (CachePreview item in e.NewItems)
                {
                    item.Item = this;
                }
            }
            if (e.OldItems != null)
            {
                foreach (CachePreview item in e.OldItems)
                {
                    if (ReferenceEquals(item.Item, this))
                    {
                        item.Item = null;
                    }
                }
            }
        }
    }
}
