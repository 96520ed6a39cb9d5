/*
 * Records one file on the user's side that belongs to a product, with its plain path, an encoded
 * form of that path and a file hash. It links to a Product, where it is listed in PhysicalFiles,
 * and optionally to one ProductFile, which points back through PhysicalMatch. Primitive setters
 * raise change events only when the value differs. The reference setters raise none, so
 * SetProductFile wraps the ProductFile assignment in events. ChangeFullPath keeps FullPath and
 * FullPathEnc in step, and Clone copies only the file data.
 */
using Connecter.IO;
using System;
using System.ComponentModel;
namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class Products_UserItems : INotifyPropertyChanging, INotifyPropertyChanged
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
    
        public virtual string FullPath
        {
            get { return _fullPath; }
            set
            {
                if (_fullPath != value)
                {
                    OnPropertyChanging("FullPath");
                    _fullPath = value;
                    OnPropertyChanged("FullPath");
                }
            }
        }
        private string _fullPath;
    
        public virtual string FullPathEnc
        {
            get { return _fullPathEnc; }
            set
            {
                if (_fullPathEnc != value)
                {
                    OnPropertyChanging("FullPathEnc");
                    _fullPathEnc = value;
                    OnPropertyChanged("FullPathEnc");
                }
            }
        }
        private string _fullPathEnc;
    
        public virtual string FileHash
        {
            get { return _fileHash; }
            set
            {
                if (_fileHash != value)
                {
                    OnPropertyChanging("FileHash");
                    _fileHash = value;
                    OnPropertyChanged("FileHash");
                }
            }
        }
        private string _fileHash;
    
    #endregion
    #region Navigation Properties
        
        public virtual ProductFile ProductFile
        {
            get { return _productFile; }
            set
            {
                if (!ReferenceEquals(_productFile, value))
                {
                    var previousValue = _productFile;
                    _productFile = value;
                    FixupProductFile(previousValue);
                }
            }
        }
        private ProductFile _productFile;
    
        public virtual Product Product
        {
            get { return _product; }
            set
            {
                if (!ReferenceEquals(_product, value))
                {
                    var previousValue = _product;
                    _product = value;
                    FixupProduct(previousValue);
                }
            }
        }
        private Product _product;
    
    #endregion
    #region Association Fixup
    
        private void FixupProductFile(ProductFile previousValue)
        {
            // The one-to-one link is cleared on the old ProductFile only if that file still points
            // at this item. If it has since been matched to another item, it is left untouched.
            if (previousValue != null && ReferenceEquals(previousValue.PhysicalMatch, this))
            {
                previousValue.PhysicalMatch = null;
            }

            if (ProductFile != null )
            {
                // The new file's PhysicalMatch is overwritten unconditionally, replacing whatever
                // item it pointed at before.
                ProductFile.PhysicalMatch = this;
            }
        }
    
        /// <summary>
        /// Moves this item from the old product's PhysicalFiles to the new product's. The Contains
        /// check prevents adding the same item twice. Setting null only removes it from the old
        /// product.
        /// </summary>
        private void FixupProduct(Product previousValue)
        {
            if (previousValue != null && previousValue.PhysicalFiles.Contains(this))
            {
                previousValue.PhysicalFiles.Remove(this);
            }

            if (Product != null )
            {
                if (!Product.PhysicalFiles.Contains(this))
                {
                    Product.PhysicalFiles.Add(this);
                }
            }
        }
        #endregion
    #region Functions
        /// <summary>
        /// Raises PropertyChanging and PropertyChanged for ProductFile around the assignment,
        /// because the ProductFile setter raises none. The events fire even when the same file is
        /// passed and the setter changes nothing.
        /// </summary>
        public void SetProductFile(ProductFile file)
        {
            OnPropertyChanging("ProductFile");
            this.ProductFile = file;
            OnPropertyChanged("ProductFile");
        }

        /// <summary>
        /// Updating the path through this method keeps the encoded form derived from the plain
        /// path, because it is computed from the same input by PathUtil.GetEncodedFilePath. Each
        /// setter raises its own pair of events, and FullPath changes first.
        /// </summary>
        public void ChangeFullPath(string newFullPath)
        {
            this.FullPath = newFullPath;
            this.FullPathEnc = PathUtil.GetEncodedFilePath(newFullPath);
        }

        /// <summary>
        /// The copy has ID 0 and no Product or ProductFile, so it appears in no product's
        /// PhysicalFiles until one is assigned. The initializer runs through the setters, which
        /// raise events on an object that has no subscribers yet.
        /// </summary>
        public Products_UserItems Clone()
        {
            return new Products_UserItems() { FileHash = this.FileHash, FullPath = this.FullPath, FullPathEnc = this.FullPathEnc };
        }
        #endregion
    #region Notify PropertyChanging and PropertyChanged

        public event PropertyChangingEventHandler PropertyChanging;    
        
        protected void OnPropertyChanging(string propertyName)
        {
            var propertyChanging = PropertyChanging;
            if (propertyChanging != null)
            {
                propertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }    
        
        public event PropertyChangedEventHandler PropertyChanged;    
        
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
