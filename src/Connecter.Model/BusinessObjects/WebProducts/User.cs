/*
 * Represents a user account in a market, with a name, an OAuth token and token secret, and a
 * separate ID on the web side. Products is a many-to-many link: adding a product to this user's
 * list also adds the user to that product's Users, and removing one takes the user out. Setting
 * Market moves the user between the markets' Users collections. The Products list is created
 * lazily as a FixupCollection whose CollectionChanged event drives the link updates. Primitive
 * setters raise change events only when the value differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class User : IUser, INotifyPropertyChanging, INotifyPropertyChanged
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

        /// <summary>
        /// The token and secret are stored exactly as given. Their change events carry only the
        /// property name, not the value.
        /// </summary>
        public virtual string OauthToken
        {
            get { return _oauthToken; }
            set
            {
                if (_oauthToken != value)
                {
                    OnPropertyChanging("OauthToken");
                    _oauthToken = value;
                    OnPropertyChanged("OauthToken");
                }
            }
        }
        private string _oauthToken;

        public virtual string OauthTokenSecret
        {
            get { return _oauthTokenSecret; }
            set
            {
                if (_oauthTokenSecret != value)
                {
                    OnPropertyChanging("OauthTokenSecret");
                    _oauthTokenSecret = value;
                    OnPropertyChanged("OauthTokenSecret");
                }
            }
        }
        private string _oauthTokenSecret;

        /// <summary>
        /// No code here ties IDOnWeb to ID. The two are set independently, and either may be 0.
        /// </summary>
        public virtual long IDOnWeb
        {
            get { return _iDOnWeb; }
            set
            {
                if (_iDOnWeb != value)
                {
                    OnPropertyChanging("IDOnWeb");
                    _iDOnWeb = value;
                    OnPropertyChanged("IDOnWeb");
                }
            }
        }
        private long _iDOnWeb;
    #endregion
    #region Navigation Properties

        public virtual IList<Product> Products
        {
            get
            {
                // The collection is created on the first read, which raises PropertyChanging and
                // PropertyChanged. The handler is attached before the list is exposed, so even the
                // first Add is mirrored onto the product.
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
                    // Detaches the handler from the list being replaced, so edits to it no longer
                    // change any product's Users.
                    var previousValue = _products as FixupCollection<Product>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupProducts;
                    }
                    OnPropertyChanging("Products");
                    _products = value;
                    // The handler is attached only when the new value is a FixupCollection.
                    // Products already in the assigned list are not added to their Users, and a
                    // list of any other type gets no mirroring.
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
    
        public virtual Market Market
        {
            get { return _market; }
            set
            {
                // Compares by reference. This setter raises no change events; FixupMarket updates
                // the market's Users.
                if (!ReferenceEquals(_market, value))
                {
                    var previousValue = _market;
                    _market = value;
                    FixupMarket(previousValue);
                }
            }
        }
        private Market _market;
    
    #endregion

    #region Association Fixup
    
        /// <summary>
        /// Takes this user out of the old market's Users and adds it to the new one if it is not
        /// already present. Setting null only removes it.
        /// </summary>
        private void FixupMarket(Market previousValue)
        {
            if (previousValue != null && previousValue.Users.Contains(this))
            {
                previousValue.Users.Remove(this);
            }
    
            if (Market != null )
            {
                if (!Market.Users.Contains(this))
                {
                    Market.Users.Add(this);
                }
            }
        }
    
        /// <summary>
        /// Mirrors changes in this user's Products onto each product's Users. The Contains checks
        /// mean a product that already lists this user gets no duplicate entry, and a product that
        /// does not list it is not touched on removal. For example, adding product P to two users
        /// leaves both users in P.Users once each.
        /// </summary>
        private void FixupProducts(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Items are cast to Product, so the list is expected to hold only Product
                // instances.
                foreach (Product item in e.NewItems)
                {
                    if (!item.Users.Contains(this))
                    {
                        item.Users.Add(this);
                    }
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Product item in e.OldItems)
                {
                    if (item.Users.Contains(this))
                    {
                        item.Users.Remove(this);
                    }
                }
            }
        }
        #endregion

    #region Notify PropertyChanging and PropertyChanged

        public event PropertyChangingEventHandler PropertyChanging;    
        
        /// <summary>
        /// Uses the same local-copy pattern as the other entities, guarding against an unsubscribe
        /// between the check and the call.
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
