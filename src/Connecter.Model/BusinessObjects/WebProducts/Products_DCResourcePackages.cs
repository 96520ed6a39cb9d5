/*
 * A link row that joins one Product to one DCResourcePackage and stores a size string for that
 * pairing. It keeps the foreign key values and the navigation references consistent in both
 * directions. Setting a reference copies that object's ID into the matching key. Setting a key to
 * an ID that differs from the loaded reference drops the reference. The reference setters also
 * move this row between the link collections of the old and new parents. Only
 * DCResourcePackageSize raises change notifications; changes to keys and references raise none.
 */
using System;
using System.ComponentModel;
namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class Products_DCResourcePackages : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Primitive Properties
        public virtual long Product_ID
        {
            get { return _product_ID; }
            set
            {
                if (_product_ID != value)
                {
                    // Clears the reference when the new key disagrees with the loaded product, so
                    // the key and the reference never name different products. For example, if
                    // Product.ID is 5 and Product_ID is set to 7, Product becomes null, which
                    // removes this row from product 5's DCResourcePackages, and then 7 is stored.
                    if (Product != null && Product.ID != value)
                    {
                        Product = null;
                    }
                    // The key is stored without raising PropertyChanging or PropertyChanged.
                    _product_ID = value;
                }
            }
        }
        private long _product_ID;
    
        public virtual long DCResourcePackage_ID
        {
            get { return _dCResourcePackage_ID; }
            set
            {
                if (_dCResourcePackage_ID != value)
                {
                    // Follows the same rule as Product_ID. A mismatching key drops the loaded
                    // package, and that fixup removes this row from the package's
                    // Products_DCResourcePackages.
                    if (DCResourcePackage != null && DCResourcePackage.ID != value)
                    {
                        DCResourcePackage = null;
                    }
                    _dCResourcePackage_ID = value;
                }
            }
        }
        private long _dCResourcePackage_ID;
    
        public virtual string DCResourcePackageSize
        {
            get { return _dCResourcePackageSize; }
            set
            {
                if (_dCResourcePackageSize != value)
                {
                    OnPropertyChanging("DCResourcePackageSize");
                    _dCResourcePackageSize = value;
                    OnPropertyChanged("DCResourcePackageSize");
                }
            }
        }
        private string _dCResourcePackageSize;
    
    #endregion
    #region Navigation Properties
        
    
        public virtual DCResourcePackage DCResourcePackage
        {
            get { return _dCResourcePackage; }
            set
            {
                // Comparison is by reference, so a different package object with the same ID still
                // triggers the fixup and the key sync.
                if (!ReferenceEquals(_dCResourcePackage, value))
                {
                    var previousValue = _dCResourcePackage;
                    _dCResourcePackage = value;
                    FixupDCResourcePackage(previousValue);
                }
            }
        }
        private DCResourcePackage _dCResourcePackage;
    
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
    
        /// <summary>
        /// Detaches this row from the old package's link collection and attaches it to the new one.
        /// The Contains check prevents duplicates. It then copies the package ID into
        /// DCResourcePackage_ID.
        /// </summary>
        private void FixupDCResourcePackage(DCResourcePackage previousValue)
        {
            if (previousValue != null && previousValue.Products_DCResourcePackages.Contains(this))
            {
                previousValue.Products_DCResourcePackages.Remove(this);
            }
    
            if (DCResourcePackage != null )
            {
                if (!DCResourcePackage.Products_DCResourcePackages.Contains(this))
                {
                    DCResourcePackage.Products_DCResourcePackages.Add(this);
                }
                // The key is written through its setter, which does not clear the reference here
                // because the value equals DCResourcePackage.ID. With a package whose ID is 12 and
                // a key of 0, the key becomes 12 and the reference stays set.
                if (DCResourcePackage_ID != DCResourcePackage.ID)
                {
                    DCResourcePackage_ID = DCResourcePackage.ID;
                }
            }
        }
    
        /// <summary>
        /// This mirrors FixupDCResourcePackage. On Product, the collection named DCResourcePackages
        /// holds these link rows, not packages. Setting null only detaches from the old product and
        /// leaves Product_ID unchanged.
        /// </summary>
        private void FixupProduct(Product previousValue)
        {
            if (previousValue != null && previousValue.DCResourcePackages.Contains(this))
            {
                previousValue.DCResourcePackages.Remove(this);
            }

            if (Product != null )
            {
                if (!Product.DCResourcePackages.Contains(this))
                {
                    Product.DCResourcePackages.Add(this);
                }
                if (Product_ID != Product.ID)
                {
                    Product_ID = Product.ID;
                }
            }
        }
        #endregion
    #region Notify PropertyChanging and PropertyChanged

        public event PropertyChangingEventHandler PropertyChanging;    
        
        /// <summary>
        /// This event is raised only by DCResourcePackageSize in this class.
        /// </summary>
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
