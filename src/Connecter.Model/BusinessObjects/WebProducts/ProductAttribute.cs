/*
 * Holds one attribute entry of a Product: an ID, an int Attribute and a string Value, plus a
 * single Product reference kept in step with that product's ProductAttributes list. The scalar
 * setters raise PropertyChanging then PropertyChanged only when the value differs. The Product
 * setter stores the new reference and then runs FixupProduct, which moves the entry from the old
 * product's list to the new one.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class ProductAttribute : INotifyPropertyChanging, INotifyPropertyChanged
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
        public virtual int Attribute
        {
            get
            {
                return _attribute;
            }
            set
            {
                // The comparison is on int values; assigning the current value raises nothing.
                if (_attribute != value)
                {
                    OnPropertyChanging("Attribute");
                    _attribute = value;
                    OnPropertyChanged("Attribute");
                }
            }
        }
        private int _attribute;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Strings are compared by content, so only a different text, or a switch between
                // null and non-null, raises the events.
                if (_value != value)
                {
                    OnPropertyChanging("Value");
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
        private string _value;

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
                // This guard ends the round trip. When FixupProduct adds this entry to
                // Product.ProductAttributes, Product's handler assigns this property the same
                // instance, and the guard turns that into a no-op. The setter raises no change
                // events for Product.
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
        /// Example: moving from product P to Q removes this entry from P.ProductAttributes. P's
        /// handler then leaves Product alone, because it already points at Q, and the entry is
        /// added to Q's list. A null new value only removes it.
        /// </summary>
        private void FixupProduct(Product previousValue)
        {
            if (previousValue != null && previousValue.ProductAttributes.Contains(this))
            {
                previousValue.ProductAttributes.Remove(this);
            }
            if (Product != null && !Product.ProductAttributes.Contains(this))
            {
                Product.ProductAttributes.Add(this);
            }
        }

        #endregion

        #region Change Notification

        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnPropertyChanging(string propertyName)
        {
            // The local copy protects against a handler being removed between the null check and
            // the call.
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }

}
