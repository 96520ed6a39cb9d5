/*
 * Describes one preview image of a CacheItem: its index, local file name, pixel size and optional
 * thumbnail ID. It is linked to its owner through Item with the same two-way handshake as
 * CacheItemAttribute. Value setters raise PropertyChanging and PropertyChanged around each real
 * change; Item raises neither. Equality combines the owner, compared by CacheItem path, with ID,
 * so separate preview objects can be equal.
 */
using System;
using System.ComponentModel;
using Connecter.DataAccess;

namespace Connecter.Model.BusinessObjects.Cache
{
    public class CachePreview : IImagePreview, IIndexable, IEquatable<IImagePreview>, IEquatable<CachePreview>, INotifyPropertyChanging, INotifyPropertyChanged
    {
        private long _iD;
        private int _index;
        private string _localFileNameEnc;
        private int _width;
        private int _height;
        private long? _thumbnail_ID;
        private CacheItem _item;

		public CachePreview() { }

		/// <summary>
		/// Defaults give an Index of -1, a size of 0 by 0 and no thumbnail. Values go through the
		/// setters, but no handler can be attached yet, so no events are seen.
		/// </summary>
		public CachePreview(long id, int index = -1, string localFilenameEnc = null, int width = 0, int height = 0, long? thumbnailId = null)
		{
			this.ID = id;
			this.Index = index;
			this.LocalFileNameEnc = localFilenameEnc;
			this.Width = width;
			this.Height = height;
			this.Thumbnail_ID = thumbnailId;
		}

		/// <summary>
		/// Copies only ID and Thumbnail_ID, raising change events for whichever differs. Index,
		/// file name, size and Item are kept. A null argument throws NullReferenceException.
		/// </summary>
		public void SyncWith(CachePreview preview)
		{
			this.ID = preview.ID;
			this.Thumbnail_ID = preview.Thumbnail_ID;
		}

		/// <summary>
		/// Any IImagePreview that is not a CachePreview is unequal, even if its values match.
		/// </summary>
		public bool Equals(IImagePreview other)
		{
			if (other == null) { return false; }

			if (ReferenceEquals(this, other)) { return true; }

			var otherPreview = other as CachePreview;
			if (otherPreview == null) { return false; }

			return EqualsCore(otherPreview);			
		}

		public bool Equals(CachePreview other)
		{
			if (other == null) { return false; }

			if (ReferenceEquals(this, other)) { return true; }

			return EqualsCore(other);
		}

		/// <summary>
		/// Owners are compared with CacheItem.Equals, so case in the path is ignored. A preview
		/// with ID 5 under an item for "p1" equals a preview with ID 5 under a separate item for
		/// "P1". Two ownerless previews are equal when their IDs match. FixupCollection.Contains
		/// goes through this IEquatable, so a second preview with the same owner and ID counts as
		/// already present and is not added.
		/// </summary>
		protected bool EqualsCore(CachePreview other)
		{
			bool result = false;
			if(this.Item != null)
			{
				result = this.Item.Equals(other.Item) && this.ID == other.ID;
			}
			else
				{
					result = (other.Item == null) && this.ID == other.ID;
				}
			return result;
		}

		public override string ToString()
		{
			return string.Format("CachePreview - LocalFileNameEnc:{0}", this.LocalFileNameEnc);
		}

		#region CacheItemPreview Members

		public virtual long ID
        {
            get { return _iD; }
            set
            {
                if (_iD == value)
                {
                    return;
                }
                OnPropertyChanging("ID");
                _iD = value;
                OnPropertyChanged("ID");
            }
        }
        public virtual int Index
        {
            get { return _index; }
            set
            {
                if (_index == value)
                {
                    return;
                }
                OnPropertyChanging("Index");
                _index = value;
                OnPropertyChanged("Index");
            }
        }
        public virtual string LocalFileNameEnc
        {
            get { return _localFileNameEnc; }
            set
            {
                if (_localFileNameEnc == value)
                {
                    return;
                }
                OnPropertyChanging("LocalFileNameEnc");
                _localFileNameEnc = value;
                OnPropertyChanged("LocalFileNameEnc");
            }
        }
        public virtual int Width
        {
            get { return _width; }
            set
            {
                if (_width == value)
                {
                    return;
                }
                OnPropertyChanging("Width");
                _width = value;
                OnPropertyChanged("Width");
            }
        }
        public virtual int Height
        {
            get { return _height; }
            set
            {
                if (_height == value)
                {
                    return;
                }
                OnPropertyChanging("Height");
                _height = value;
                OnPropertyChanged("Height");
            }
        }
        public virtual long? Thumbnail_ID
        {
            get { return _thumbnail_ID; }
            set
            {
                if (_thumbnail_ID == value)
                {
                    return;
                }
                OnPropertyChanging("Thumbnail_ID");
                _thumbnail_ID = value;
                OnPropertyChanged("Thumbnail_ID");
            }
        }
        /// <summary>
        /// Same handshake as CacheItemAttribute.Item. The field is set before FixupItem, so the
        /// owner's FixupPreviews sees this preview already linked and stops the cycle.
        /// </summary>
        public virtual CacheItem Item
        {
            get { return _item; }
            set
            {
                if (!ReferenceEquals(_item, value))
                {
                    var previousValue = _item;
                    _item = value;
                    FixupItem(previousValue);
                }
            }
        }

        /// <summary>
        /// Removing from the old list fires FixupPreviews, which leaves Item alone because it no
        /// longer points to the old owner. A null Item only detaches.
        /// </summary>
        private void FixupItem(CacheItem previousValue)
        {
            if (previousValue != null && previousValue.Previews.Contains(this))
            {
                previousValue.Previews.Remove(this);
            }
            if (Item != null)
            {
                if (!Item.Previews.Contains(this))
                {
                    Item.Previews.Add(this);
                }
            }
        }

        #endregion CacheItemPreview Members

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// The event is raised only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler evnt = PropertyChanging;
            if (evnt != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanging Members

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler evnt = PropertyChanged;
            if (evnt != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members
    }
}
