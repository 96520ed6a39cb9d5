/*
 * Holds one preview image of a product: its ID, a Guid string, an ordering Index, its pixel Width
 * and Height, and links to a thumbnail and a full-size image. Each primitive setter stores the
 * value and raises PropertyChanging before and PropertyChanged after, but only when the new value
 * differs, so assigning the same value raises no events. Setting Product updates the other end of
 * the association by moving this preview between the ProductPreviews collections of the old and
 * new product. Equality with other IImagePreview instances compares only the ID.
 */
using Connecter;
using Connecter.Model.BusinessObjects;
using System;
using System.ComponentModel;
namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class ProductPreview : IImagePreview, IIndexable, IEquatable<IImagePreview>, INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Primitive Properties
        public virtual long ID
        {
            get { return _iD; }
            set
            {
                if (_iD != value)
                {
                    OnPropertyChanging("ID");
                    _iD = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        private long _iD;

        public virtual string Guid
        {
            get { return _guid; }
            set
            {
                // For strings, != compares contents, so assigning an equal string held in a
                // different instance raises no events.
                if (_guid != value)
                {
                    OnPropertyChanging("Guid");
                    _guid = value;
                    OnPropertyChanged("Guid");
                }
            }
        }
        private string _guid;

        public virtual int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    OnPropertyChanging("Index");
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }
        }
        private int _index;

        public virtual int Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    OnPropertyChanging("Width");
                    _width = value;
                    OnPropertyChanged("Width");
                }
            }
        }
        private int _width;

        public virtual int Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    OnPropertyChanging("Height");
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
        }
        private int _height;

        public virtual string LinkThumbnail
        {
            get { return _linkThumbnail; }
            set
            {
                if (_linkThumbnail != value)
                {
                    OnPropertyChanging("LinkThumbnail");
                    _linkThumbnail = value;
                    OnPropertyChanged("LinkThumbnail");
                }
            }
        }
        private string _linkThumbnail;

        public virtual string LinkFullsize
        {
            get { return _linkFullsize; }
            set
            {
                if (_linkFullsize != value)
                {
                    OnPropertyChanging("LinkFullsize");
                    _linkFullsize = value;
                    OnPropertyChanged("LinkFullsize");
                }
            }
        }
        private string _linkFullsize;
        #endregion
    #region Navigation Properties
        public virtual Product Product
        {
            get { return _product; }
            set
            {
                // Compares references, not IDs, so a different Product object with the same ID
                // still counts as a change and runs the fixup. This setter raises no change
                // events.
                if (!ReferenceEquals(_product, value))
                {
                    // The old product is kept because the field already holds the new one when
                    // FixupProduct runs, and the old product is still needed to detach this
                    // preview.
                    var previousValue = _product;
                    _product = value;
                    FixupProduct(previousValue);
                }
            }
        }
        private Product _product;
     
    #endregion
    #region Association Fixup
    
        /// <summary>
        /// Removes this preview from the old product's ProductPreviews and adds it to the new
        /// product's list. The Contains checks prevent a duplicate entry when the other side
        /// already holds this preview. For example, moving a preview from product A to product B
        /// leaves it once in B and no longer in A. Setting null only removes it from the old
        /// product.
        /// </summary>
        private void FixupProduct(Product previousValue)
        {
            if (previousValue != null && previousValue.ProductPreviews.Contains(this))
            {
                previousValue.ProductPreviews.Remove(this);
            }
    
            if (Product != null )
            {
                if (!Product.ProductPreviews.Contains(this))
                {
                    Product.ProductPreviews.Add(this);
                }
            }
        }
    
        #endregion
    #region Notify PropertyChanging and PropertyChanged
        /// <summary>
        /// Only ProductPreview instances can be equal. Any other IImagePreview returns false even
        /// if it reports the same ID. Two distinct previews whose ID is still 0 compare equal.
        /// </summary>
        public bool Equals(IImagePreview other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            var typed = other as ProductPreview;
            if (typed == null) return false;
            return EqualsCore(typed);
        }
        /// <summary>
        /// Ignores every field except ID, so previews with different links or sizes but the same ID
        /// are equal.
        /// </summary>
        protected bool EqualsCore(ProductPreview other)
        {
            return ID == other.ID;
        }
        public event PropertyChangingEventHandler PropertyChanging;    
        
        protected void OnPropertyChanging(string propertyName)
        {
            // Copies the delegate to a local first, so a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var propertyChanging = PropertyChanging;
            if (propertyChanging != null)
            {
                propertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }    
        
        public event PropertyChangedEventHandler PropertyChanged;    
        
        /// <summary>
        /// Follows the same local-copy pattern as OnPropertyChanging. It is called after the field
        /// is stored, so handlers read the new value.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
