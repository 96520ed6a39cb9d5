/*
 * Holds one resource package as an entity that announces its own changes. Each scalar setter skips
 * equal values and otherwise raises PropertyChanging before the store and PropertyChanged after
 * it. The two child lists are created lazily as FixupCollection instances. Their CollectionChanged
 * handlers keep each child's DCResourcePackage back-reference in step with membership: added
 * children are pointed at this package and removed ones are let go. FileTypes and Index are
 * read-only views derived from Extensions and IDOnWeb.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class DCResourcePackage : IDCResourcePackage, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Alias of Extensions, so it follows that field and raises no notification of its own.
        /// </summary>
        public string FileTypes
        {
            get
            {
                return Extensions;
            }
        }

        /// <summary>
        /// Narrows IDOnWeb from long to int. Convert.ToInt32 throws OverflowException outside the
        /// int range, for example for an IDOnWeb of 3000000000.
        /// </summary>
        public int Index
        {
            get
            {
                return Convert.ToInt32(this.IDOnWeb);
            }
        }
        #region Primitive Properties

        private long _iD;
        public virtual long ID
        {
            get
            {
                return _iD;
            }
            set
            {
                // The equality guard keeps events from firing on no-op assignments. For the string
                // properties below, == compares by value, so assigning an equal but distinct
                // string raises nothing.
                if (_iD == value)
                {
                    return;
                }
                
                // Changing is raised while the field still holds the old value, so listeners can
                // still read it; Changed follows once the new value is stored.
                OnPropertyChanging("ID");
                _iD = value;
                OnPropertyChanged("ID");
            }
        }
    
        private long _iDOnWeb;
        public virtual long IDOnWeb
        {
            get
            {
                return _iDOnWeb;
            }
            set
            {
                if (_iDOnWeb == value)
                {
                    return;
                }
                
                OnPropertyChanging("IDOnWeb");
                _iDOnWeb = value;
                OnPropertyChanged("IDOnWeb");
            }
        }
    
        private string _name;
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name == value)
                {
                    return;
                }
                
                OnPropertyChanging("Name");
                _name = value;
                OnPropertyChanged("Name");
            }
        }
    
        private string _description;
        public virtual string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description == value)
                {
                    return;
                }
                
                OnPropertyChanging("Description");
                _description = value;
                OnPropertyChanged("Description");
            }
        }
    
        private string _extensions;
        public virtual string Extensions
        {
            get
            {
                return _extensions;
            }
            set
            {
                if (_extensions == value)
                {
                    return;
                }
                
                OnPropertyChanging("Extensions");
                _extensions = value;
                OnPropertyChanged("Extensions");
            }
        }

        #endregion

        #region Navigation Properties

    /// <summary>
    /// Backing list for ProductFiles; it stays null until the first read or assignment.
    /// </summary>
    private IList<ProductFile> _productFiles;
        public virtual IList<ProductFile> ProductFiles
        {
            get
            {
                // The first read creates the collection and hooks the fixup before storing it, so
                // even this getter raises PropertyChanging and PropertyChanged for ProductFiles,
                // once.
                if (_productFiles == null)
                {
    				OnPropertyChanging("ProductFiles");

                    var newCollection = new FixupCollection<ProductFile>();
                    newCollection.CollectionChanged += FixupProductFiles;
                    _productFiles = newCollection;
    				OnPropertyChanged("ProductFiles");
    
                }
                return _productFiles;
            }
            set
            {
                // Reassigning the same instance does nothing, which keeps the fixup handler from
                // being hooked twice.
                if (!ReferenceEquals(_productFiles, value))
                {
                    // Only FixupCollection instances carry the fixup handler. A plain IList
                    // assigned here is stored as is, and its changes do not update the children's
                    // back-references.
                    var previousValue = _productFiles as FixupCollection<ProductFile>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupProductFiles;
                    }
                    OnPropertyChanging("ProductFiles");
                    _productFiles = value;
                    var newValue = value as FixupCollection<ProductFile>;
                    if (newValue != null)
                    {
                        // Hooking only reacts to later changes: items already in the assigned
                        // collection are not pointed at this package by this setter.
                        newValue.CollectionChanged += FixupProductFiles;
                    }
                    OnPropertyChanged("ProductFiles");
                }
            }
        }

        private IList<Products_DCResourcePackages> _products_DCResourcePackages;
        /// <summary>
        /// Uses the same lazy creation and rehooking scheme as ProductFiles, for the link rows
        /// between products and this package.
        /// </summary>
        public virtual IList<Products_DCResourcePackages> Products_DCResourcePackages
        {
            get
            {
                if (_products_DCResourcePackages == null)
                {
    				OnPropertyChanging("Products_DCResourcePackages");

                    var newCollection = new FixupCollection<Products_DCResourcePackages>();
                    newCollection.CollectionChanged += FixupProducts_DCResourcePackages;
                    _products_DCResourcePackages = newCollection;
    				OnPropertyChanged("Products_DCResourcePackages");
    
                }
                return _products_DCResourcePackages;
            }
            set
            {
                if (!ReferenceEquals(_products_DCResourcePackages, value))
                {
                    var previousValue = _products_DCResourcePackages as FixupCollection<Products_DCResourcePackages>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupProducts_DCResourcePackages;
                    }
                    OnPropertyChanging("Products_DCResourcePackages");
                    _products_DCResourcePackages = value;
                    var newValue = value as FixupCollection<Products_DCResourcePackages>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupProducts_DCResourcePackages;
                    }
                    OnPropertyChanged("Products_DCResourcePackages");
                }
            }
        }

        #endregion

        #region Association Fixup
    
        /// <summary>
        /// Keeps each ProductFile's DCResourcePackage in step with membership in ProductFiles. New
        /// items are handled before old ones.
        /// </summary>
        private void FixupProductFiles(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ProductFile item in e.NewItems)
                {
                    item.DCResourcePackage = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (ProductFile item in e.OldItems)
                {
                    // A removed item is detached only if it still points here, so an item already
                    // moved into another package keeps its new owner.
                    if (ReferenceEquals(item.DCResourcePackage, this))
                    {
                        item.DCResourcePackage = null;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FixupProductFiles for the product link rows, with the same ownership check on
        /// removal.
        /// </summary>
        private void FixupProducts_DCResourcePackages(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Products_DCResourcePackages item in e.NewItems)
                {
                    item.DCResourcePackage = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Products_DCResourcePackages item in e.OldItems)
                {
                    if (ReferenceEquals(item.DCResourcePackage, this))
                    {
                        item.DCResourcePackage = null;
                    }
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Raised by the scalar setters and by both list properties before a change; it does
        /// nothing when nobody is subscribed.
        /// </summary>
        protected void OnPropertyChanging(String propertyName)
        {
            if (PropertyChanging != null)
                PropertyChanging(this, new System.ComponentModel.PropertyChangingEventArgs(propertyName));
        }
    
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
