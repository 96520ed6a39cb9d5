/*
 * Describes one file of a Product, with its name, hash, a hash history string and size, and links
 * it to a Product, a Products_UserItems match and a DCResourcePackage. The scalar setters raise
 * PropertyChanging before and PropertyChanged after a real change. Each navigation setter stores
 * the new reference first and then calls its Fixup method. That method removes this file from the
 * previous owner's side and adds it to the new owner's: the ProductFiles list on Product and on
 * DCResourcePackage, or the single ProductFile reference on Products_UserItems.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class ProductFile : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Scalar Properties
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual long ID
        {
            get
            {
                return _iD;
            }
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
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // Strings are compared by content, so assigning an equal name raises no events.
                if (_fileName != value)
                {
                    OnPropertyChanging("FileName");
                    _fileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }
        private string _fileName;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual string FileHash
        {
            get
            {
                return _fileHash;
            }
            set
            {
                // Same content comparison; FileHash and FileHashesHistory are stored separately,
                // and neither setter touches the other.
                if (_fileHash != value)
                {
                    OnPropertyChanging("FileHash");
                    _fileHash = value;
                    OnPropertyChanged("FileHash");
                }
            }
        }
        private string _fileHash;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual string FileHashesHistory
        {
            get
            {
                return _fileHashesHistory;
            }
            set
            {
                if (_fileHashesHistory != value)
                {
                    OnPropertyChanging("FileHashesHistory");
                    _fileHashesHistory = value;
                    OnPropertyChanged("FileHashesHistory");
                }
            }
        }
        private string _fileHashesHistory;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual long FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                // The comparison is on long values, so the same size assigned again is silent.
                if (_fileSize != value)
                {
                    OnPropertyChanging("FileSize");
                    _fileSize = value;
                    OnPropertyChanged("FileSize");
                }
            }
        }
        private long _fileSize;

        #endregion

        #region Navigation Properties
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual Product Product
        {
            get
            {
                return _product;
            }
            set
            {
                // When Product's FixupProductFiles assigns the same product back, this guard makes
                // that assignment a no-op. No change events are raised for Product.
                if (!ReferenceEquals(_product, value))
                {
                    var previousValue = _product;
                    _product = value;
                    FixupProduct(previousValue);
                }
            }
        }
        private Product _product;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual Products_UserItems PhysicalMatch
        {
            get
            {
                return _physicalMatch;
            }
            set
            {
                // This is a one-to-one link, and setting it raises no change events.
                if (!ReferenceEquals(_physicalMatch, value))
                {
                    var previousValue = _physicalMatch;
                    _physicalMatch = value;
                    FixupPhysicalMatch(previousValue);
                }
            }
        }
        private Products_UserItems _physicalMatch;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual DCResourcePackage DCResourcePackage
        {
            get
            {
                return _dCResourcePackage;
            }
            set
            {
                // Same reference guard and write-then-fixup order as Product.
                if (!ReferenceEquals(_dCResourcePackage, value))
                {
                    var previousValue = _dCResourcePackage;
                    _dCResourcePackage = value;
                    FixupDCResourcePackage(previousValue);
                }
            }
        }
        private DCResourcePackage _dCResourcePackage;

        #endregion

        #region Association Fixup
    
        /// <summary>
        /// Moving from product P to Q takes this file out of P.ProductFiles, where P's handler sees
        /// Product is now Q and does not clear it, and then adds it to Q.ProductFiles. The Contains
        /// checks prevent duplicates.
        /// </summary>
        private void FixupProduct(Product previousValue)
        {
            if (previousValue != null && previousValue.ProductFiles.Contains(this))
            {
                previousValue.ProductFiles.Remove(this);
            }
            if (Product != null && !Product.ProductFiles.Contains(this))
            {
                Product.ProductFiles.Add(this);
            }
        }
    
        /// <summary>
        /// The old match is cleared only if its ProductFile still points at this file, so a match
        /// already linked to another file is left alone. The new match is always assigned, with no
        /// Contains-style check first.
        /// </summary>
        private void FixupPhysicalMatch(Products_UserItems previousValue)
        {
            if (previousValue != null && ReferenceEquals(previousValue.ProductFile, this))
            {
                previousValue.ProductFile = null;
            }
            if (PhysicalMatch != null)
            {
                PhysicalMatch.ProductFile = this;
            }
        }
    
        /// <summary>
        /// Same remove-then-add steps as FixupProduct, applied to the resource package's
        /// ProductFiles list. A null new value only removes the file.
        /// </summary>
        private void FixupDCResourcePackage(DCResourcePackage previousValue)
        {
            if (previousValue != null && previousValue.ProductFiles.Contains(this))
            {
                previousValue.ProductFiles.Remove(this);
            }
            if (DCResourcePackage != null && !DCResourcePackage.ProductFiles.Contains(this))
            {
                DCResourcePackage.ProductFiles.Add(this);
            }
        }

        #endregion

        #region Change Notification

        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnPropertyChanging(string propertyName)
        {
            // The handler is copied before the null check so that a concurrent unsubscribe cannot
            // null it mid-call.
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Same local-copy pattern, used for the event raised after each value change.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }

}
