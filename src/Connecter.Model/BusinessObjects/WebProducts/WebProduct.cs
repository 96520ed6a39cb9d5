/*
 * Adapts a Product for the web layer. Identity, name, link, flags, categories and previews are
 * read through to the wrapped Product, while file lists are built by the subclass hooks. The
 * constructor subscribes to the wrapped product's property events, which are re-raised under the
 * same names. It also subscribes to the product's two file collections. Their changes drop the
 * cached ProductFiles list and re-raise ProductFilesChanged with the items wrapped by
 * WrapProductFiles or WrapPhysicalFiles. A name-keyed table of external properties, locked on the
 * dictionary itself, lets callers attach extra values to a product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Collections.Specialized;
using sybelio.ComponentModel;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public abstract class WebProduct : NotifyingPropertyChangeObject, IWebProduct, IEquatable<WebProduct>
    {
        /// <summary>
        /// Callback told which property was read. It may be null, in which case OnPropertyAccessed
        /// does nothing.
        /// </summary>
        private readonly Action<WebProduct,string> mOnPropertyAccessed;
        /// <summary>
        /// Also serves as the lock object for every external property read and write.
        /// </summary>
        private readonly Dictionary<string, WebProductExternalProperty> mExternalProperties =
            new Dictionary<string, WebProductExternalProperty>();

        /// <summary>
        /// Cache for ProductFiles. Every file collection change sets it back to null so the next
        /// read rebuilds it.
        /// </summary>
        private ImmutableList<IWebProductFile> mWebProductFiles;

        /// <summary>
        /// Both file collections are cast to INotifyCollectionChanged; a collection that does not
        /// implement that interface makes the cast throw InvalidCastException.
        /// </summary>
        public WebProduct(Product wrapped,Action<WebProduct, string> onPropertyAccessed)
        {
            WrappedProduct = wrapped;
            WrappedProduct.PropertyChanging += OnWrappedProductPropertyChanging;
            WrappedProduct.PropertyChanged += OnWrappedProductPropertyChanged;

            ((System.Collections.Specialized.INotifyCollectionChanged)WrappedProduct.PhysicalFiles).CollectionChanged += OnWebProductPhysicalFilesChangedEventHandler;
            ((System.Collections.Specialized.INotifyCollectionChanged)WrappedProduct.ProductFiles).CollectionChanged += OnWebProductProductFilesEventHandler;

            mOnPropertyAccessed = onPropertyAccessed;
        }

        protected abstract IEnumerable<IWebProductFile> GetProductFiles();
        protected abstract IEnumerable<IWebProductFile> WrapProductFiles(IEnumerable<ProductFile> files);
        protected abstract IEnumerable<IWebProductFile> WrapPhysicalFiles(IEnumerable<Products_UserItems> files);

        public Product WrappedProduct { get; private set; }
        public IEnumerable<WebProductExternalProperty> ExternalProperties
        {
            get
            {
                lock (mExternalProperties)
                {
                    // ToArray returns a snapshot copied under the lock, so callers can enumerate
                    // it while other threads add or remove entries.
                    return mExternalProperties.Values.ToArray();
                }
            }
        }

        public long ID
        {
            get { return WrappedProduct.ID; }
        }
        public string Name
        {
            get { return WrappedProduct.Name; }
        }
        public string Link
        {
            get { return WrappedProduct.Link; }
        }
        public bool IsStarred
        {
            get
            {
                // SingleOrDefault throws if the product has more than one Starred attribute.
                // bool.Parse accepts only "True" or "False" (case-insensitive, surrounding
                // whitespace allowed) and throws FormatException otherwise.
                var starredAttribute = WrappedProduct.ProductAttributes.SingleOrDefault(a => a.Attribute == WebProductAttributes.Starred);
                if (starredAttribute == null)
                {
                    return false;
                }
                return bool.Parse(starredAttribute.Value);
            }
        }
        public bool IsNew { get; set; }
        public bool IsSample 
        {
            get
            {
                // Same lookup and parsing rules as IsStarred, for the Sample attribute.
                var sampleAttribute = WrappedProduct.ProductAttributes.SingleOrDefault(a => a.Attribute == WebProductAttributes.Sample);
                if (sampleAttribute == null)
                {
                    return false;
                }
                return bool.Parse(sampleAttribute.Value);
            }
        }
        public IEnumerable<IWebProductFile> ProductFiles
        {
            get
            {
                // The access callback fires on every read, even when the cached list is returned.
                OnPropertyAccessed(WebProductProperties.ProductFiles);
                if (mWebProductFiles == null)
                {
                    // Built once from the subclass hook and kept until the next collection change
                    // clears it.
                    mWebProductFiles =
                        ImmutableList.CreateRange(GetProductFiles());
                }
                return mWebProductFiles;
            }
        }
        public IEnumerable<IWebCategory> Categories
        {
            get { return WrappedProduct.Categories; }
        }
        public event NotifyCollectionChangedEventHandler ProductFilesChanged;

        /// <summary>
        /// Any IWebProduct that is not a WebProduct compares unequal, even when its IDs match.
        /// </summary>
        public bool Equals(IWebProduct other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            var webProduct = other as WebProduct;
            if (webProduct == null)
                return false;
            return EqualsCore(webProduct);
        }

        public bool Equals(WebProduct other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return EqualsCore(other);
        }

        /// <summary>
        /// Two products are equal when both ID and the wrapped IDOnWeb match. For example, a
        /// wrapper with ID 5 and IDOnWeb 12 equals a separate wrapper instance with ID 5 and
        /// IDOnWeb 12.
        /// </summary>
        protected bool EqualsCore(WebProduct other)
        {
            return ID == other.ID && WrappedProduct.IDOnWeb == other.WrappedProduct.IDOnWeb;
        }

        public override string ToString()
        {
            return String.Format("WebProduct - IDOnWeb: {0}, Name: {1}", WrappedProduct.IDOnWeb, Name);
        }

        private void OnWebProductProductFilesEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnProductFilesChanged(e.Action, e.OldItems, e.NewItems);
        }

        private void OnWebProductPhysicalFilesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnProductPhysicalFilesChanged(e.Action, e.OldItems, e.NewItems);
        }

        /// <summary>
        /// The cache is cleared before handlers run, so a handler that reads ProductFiles gets a
        /// freshly built list.
        /// </summary>
        private void OnProductFilesChanged(NotifyCollectionChangedAction action, 
            System.Collections.IList oldItems, System.Collections.IList newItems)
        {
            mWebProductFiles = null;
            var handler = ProductFilesChanged;
            if (handler != null)
            {
                IEnumerable<IWebProductFile> files = null;
                // Only one list travels in the event. Added items win, and removed items are sent
                // only when nothing was added; a Replace also carries the removed items, a Reset none.
                if (newItems != null && newItems.Count > 0)
                {
                    files = WrapProductFiles(newItems.Cast<ProductFile>());
                }
                else if (oldItems != null && oldItems.Count > 0)
                {
                    files = WrapProductFiles(oldItems.Cast<ProductFile>());
                }
                // Reset carries no items. Replace sends the wrapped new items first and the
                // wrapped old items second. Every other action sends the single list chosen above.
                var args = action == NotifyCollectionChangedAction.Reset
                    ? new NotifyCollectionChangedEventArgs(action)
                    : action == NotifyCollectionChangedAction.Replace
                        ? new NotifyCollectionChangedEventArgs(action, files.ToList(),
                            WrapProductFiles(oldItems.Cast<ProductFile>()).ToList())
                        : new NotifyCollectionChangedEventArgs(action, files.ToList());
                handler(this, args);
            }
        }

        /// <summary>
        /// Same scheme as OnProductFilesChanged, but the items are Products_UserItems wrapped by
        /// WrapPhysicalFiles; both file collections report through the one ProductFilesChanged
        /// event.
        /// </summary>
        private void OnProductPhysicalFilesChanged(NotifyCollectionChangedAction action,
            System.Collections.IList oldItems, System.Collections.IList newItems)
        {
            mWebProductFiles = null;
            var handler = ProductFilesChanged;
            if (handler != null)
            {
                IEnumerable<IWebProductFile> files = null;
                if (newItems != null && newItems.Count > 0)
                {
                    files = WrapPhysicalFiles(newItems.Cast<Products_UserItems>());
                }
                else if (oldItems != null && oldItems.Count > 0)
                {
                    files = WrapPhysicalFiles(oldItems.Cast<Products_UserItems>());
                }
                var args = action == NotifyCollectionChangedAction.Reset
                    ? new NotifyCollectionChangedEventArgs(action)
                    : action == NotifyCollectionChangedAction.Replace
                        ? new NotifyCollectionChangedEventArgs(action, files.ToList(),
                            WrapPhysicalFiles(oldItems.Cast<Products_UserItems>()).ToList())
                        : new NotifyCollectionChangedEventArgs(action, files.ToList());
                handler(this, args);
            }
        }

        /// <summary>
        /// Names are unique: adding an existing name throws WebProductExternalPropertyException
        /// rather than overwriting. To replace a value, callers remove the property first.
        /// </summary>
        public void AddExternalProperty(string name, object value, bool isReadOnly)
        {
            lock (mExternalProperties)
            {
                if (mExternalProperties.ContainsKey(name))
                {
                    throw new WebProductExternalPropertyException(
                        String.Format("ExternalProperty with name {0} already exists!", name));
                }
                mExternalProperties.Add(name, new WebProductExternalProperty(name, value, isReadOnly));
            }
        }

        /// <summary>
        /// Returns false when no property had that name.
        /// </summary>
        public bool RemoveExternalProperty(string name)
        {
            lock (mExternalProperties)
            {
                return mExternalProperties.Remove(name);
            }
        }

        public WebProductExternalProperty GetExternalProperty(string name)
        {
            lock (mExternalProperties)
            {
                // Stays null when the name is unknown, so the method returns null instead of
                // throwing.
                WebProductExternalProperty prop = null;
                mExternalProperties.TryGetValue(name, out prop);
                return prop;
            }
        }

        public event ImagePreviewsChangedEventHandler ImagePreviewsChanged;
    
        public IImagePreview MainImagePreview
        {
            // Returns the wrapped product's first preview, or null when it has none; the setter
            // always throws.
            get { return WrappedProduct.ProductPreviews.FirstOrDefault(); }
            set { throw new NotSupportedException("cannot add custom preview to webproduct"); }
        }

        public IEnumerable<IImagePreview> GetImagePreviews()
        {
            return WrappedProduct.ProductPreviews;
        }
            
        public int ImagePreviewsCount
        {
            get
            {
                 return WrappedProduct.ProductPreviews.Count;
            }
        }

        public int GeneratedImagePreviewsCount
        {
            get { return 0; }
        }

        public bool IsFromCategory(long categoryID, bool includeSubcategories)
        {
            // With includeSubcategories, the product's categories are replaced by whatever
            // AncestorsAndSelf yields for them before the ID check; without it, only the direct
            // categories are tested.
            var categories = includeSubcategories ? WrappedProduct.Categories.AncestorsAndSelf() : WrappedProduct.Categories;
            return categories.Any(c => c.ID == categoryID);
        }
    
        private void OnImagePreviewsChanged(ImagePreviewsChangeAction action, ICollection<IImagePreview> previews)
        {
            var handler = ImagePreviewsChanged;
            if (handler != null)
            {
                handler(this, new ImagePreviewsChangedEventArgs(action, previews));
            }
        }

        /// <summary>
        /// Forwards the wrapped product's change notifications under the same property name,
        /// through the base class's notification methods.
        /// </summary>
        private void OnWrappedProductPropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            OnPropertyChanging(e.PropertyName);
        }

        private void OnWrappedProductPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Does nothing when no callback was supplied to the constructor.
        /// </summary>
        private void OnPropertyAccessed(string propertyName)
        {
            if (mOnPropertyAccessed != null)
            {
                mOnPropertyAccessed(this, propertyName);
            }
        }


    }


}
