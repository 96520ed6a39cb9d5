/*
 * Holds one attribute entry of a CacheItem, an integer Attribute with a string Value, and links
 * back to its owner through Item. Each value setter that sees a real change raises
 * PropertyChanging before storing and PropertyChanged after. Item raises neither event; instead it
 * moves the attribute between owners' ItemAttributes lists.
 */
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects.Cache
{
    public class CacheItemAttribute : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private long _iD;
        private int _attribute;
        private string _value;
        private CacheItem _item;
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
        public virtual int Attribute
        {
            get { return _attribute; }
            set
            {
                if (_attribute == value)
                {
                    return;
                }
                OnPropertyChanging("Attribute");
                _attribute = value;
                OnPropertyChanged("Attribute");
            }
        }
        public virtual string Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                {
                    return;
                }
                OnPropertyChanging("Value");
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public virtual CacheItem Item
        {
            get { return _item; }
            set
            {
                // The new owner is stored before FixupItem runs. When the owner's fixup sets Item
                // back to this same instance, ReferenceEquals ends the loop.
                if (!ReferenceEquals(_item, value))
                {
                    var previousValue = _item;
                    _item = value;
                    FixupItem(previousValue);
                }
            }
        }
        /// <summary>
        /// Removes this attribute from the old owner's list; that owner's fixup skips it, because
        /// Item already points elsewhere. It then adds the attribute to the new owner's list unless
        /// it is already there. Setting Item to null only detaches.
        /// </summary>
        private void FixupItem(CacheItem previousValue)
        {
            if (previousValue != null && previousValue.ItemAttributes.Contains(this))
            {
                previousValue.ItemAttributes.Remove(this);
            }
            if (Item != null)
            {
                if (!Item.ItemAttributes.Contains(this))
                {
                    Item.ItemAttributes.Add(this);
                }
            }
        }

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
