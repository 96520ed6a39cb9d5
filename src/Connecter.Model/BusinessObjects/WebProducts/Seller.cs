/*
 * Represents a seller with a name and a website, belonging to one Market and owning a list of
 * products. Both ends of each association are kept in step. Setting Market moves this seller
 * between the markets' Sellers collections. Adding or removing items in Products sets or clears
 * each product's Seller. The Products list is created lazily as a FixupCollection whose
 * CollectionChanged event drives that fixup. Primitive setters raise change events only when the
 * value differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class Seller : INotifyPropertyChanging, INotifyPropertyChanged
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
    
        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    OnPropertyChanging("Name");
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _name;
    
        public virtual string Website
        {
            get { return _website; }
            set
            {
                if (_website != value)
                {
                    OnPropertyChanging("Website");
                    _website = value;
                    OnPropertyChanged("Website");
                }
            }
        }
        private string _website;
    
    #endregion
    #region Navigation Properties
        
        public virtual Market Market
        {
            get { return _market; }
            set
            {
                // Compares by reference. The setter raises no change events and relies on
                // FixupMarket to update the market's Sellers.
                if (!ReferenceEquals(_market, value))
                {
                    var previousValue = _market;
                    _market = value;
                    FixupMarket(previousValue);
                }
            }
        }
        private Market _market;
    
        public virtual IList<Product> Products
        {
            get
            {
                // The list is created on the first read, and that first read raises
                // PropertyChanging and PropertyChanged for Products. Later reads return the same
                // instance.
                if (_products == null)
                {
                    OnPropertyChanging("Products");
                    var newCollection = new FixupCollection<Product>();
                    newCollection.CollectionChanged += FixupProducts;
                    _products = newCollection;
                    OnPropertyChanged("Products");
                }
                return _products;
            }
            set
            {
                if (!ReferenceEquals(_products, value))
                {
                    // Unsubscribes from the list being replaced, so later edits to that list no
                    // longer change any product's Seller.
                    var previousValue = _products as FixupCollection<Product>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupProducts;
                    }
                    OnPropertyChanging("Products");
                    _products = value;
                    // Only a FixupCollection gets the handler. Any other IList is stored as is,
                    // and adding to it does not set the products' Seller. Items already in the
                    // assigned list are not fixed up either; only later changes are.
                    var newValue = value as FixupCollection<Product>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupProducts;
                    }
                    OnPropertyChanged("Products");
                }
            }
        }
        private IList<Product> _products;
    
    #endregion

    #region Association Fixup
    
        /// <summary>
        /// Removes this seller from the old market's Sellers and adds it to the new market's list
        /// if it is not already there. Setting null only removes it.
        /// </summary>
        private void FixupMarket(Market previousValue)
        {
            if (previousValue != null && previousValue.Sellers.Contains(this))
            {
                previousValue.Sellers.Remove(this);
            }
    
            if (Market != null )
            {
                if (!Market.Sellers.Contains(this))
                {
                    Market.Sellers.Add(this);
                }
            }
        }
    
        /// <summary>
        /// Every added product gets this seller. A removed product is cleared only if its Seller is
        /// still this one, so a product already moved to another seller keeps that seller. When the
        /// event reports no new or old items, nothing changes.
        /// </summary>
        private void FixupProducts(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Items are cast to Product in the loop, so the collection is expected to hold
                // only Product instances.
                foreach (Product item in e.NewItems)
                {
                    item.Seller = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Product item in e.OldItems)
                {
                    if (ReferenceEquals(item.Seller, this))
                    {
                        item.Seller = null;
                    }
                }
            }
        }
        #endregion
    #region Notify PropertyChanging and PropertyChanged

        public event PropertyChangingEventHandler PropertyChanging;    
        
        /// <summary>
        /// Copies the delegate to a local before the null check, so a concurrent unsubscribe cannot
        /// cause a null call.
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
