/*
 * Wraps a product file for the web side by pairing a catalog ProductFile with its matched physical
 * Products_UserItems entry, either of which may be absent. Initialize copies name, paths, size and
 * the user-added flag, then subscribes to property events of both wrapped objects. When a
 * ProductFile change is reported, the wrapper reads the link again from the physical file,
 * resubscribes and raises notifications again for the dependent properties. Equality compares
 * catalog files by ID and name, or, when there is no catalog file, physical files by ID and path.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.ComponentModel;

    using System.Linq.Expressions;
    using sybelio.ComponentModel;
    using sybelio.IO;

    public class WebProductFile : NotifyingPropertyChangeObject, IWebProductFile, IEquatable<WebProductFile>
    {
        /// <summary>
        /// Catalog-side file; null for a user-added file that matches no product file.
        /// </summary>
        protected ProductFile mProductFile;
        /// <summary>
        /// Physical file entry; null when a catalog file has no physical match.
        /// </summary>
        protected Products_UserItems mPhysicalFile;

        #region Construction

        protected WebProductFile()
        {
        }

        /// <summary>
        /// Paths come from the physical match when one exists, and the size comes from the catalog
        /// entry, so an unmatched file gets null paths but keeps its listed size. IsUserAdded is
        /// false on this path.
        /// </summary>
        protected void Initialize(ProductFile file)
        {
            mProductFile = file;
            mPhysicalFile = file.PhysicalMatch;

            Initialize(
                file.FileName,
                (mPhysicalFile != null) ? mPhysicalFile.FullPath : null,
                (mPhysicalFile != null) ? mPhysicalFile.FullPathEnc : null,
                file.FileSize,
                false);
        }

        /// <summary>
        /// Name and size are read from disk through FileInfo, and a file that no longer exists gets
        /// size 0. The file counts as user added exactly when it has no linked ProductFile.
        /// </summary>
        protected void Initialize(Products_UserItems physicalfile)
        {
            mPhysicalFile = physicalfile;
            mProductFile = physicalfile.ProductFile;

            var fileInfo = new System.IO.FileInfo(physicalfile.FullPath);

            Initialize(
                fileInfo.Name,
                physicalfile.FullPath,
                physicalfile.FullPathEnc,
                fileInfo.Exists ? fileInfo.Length : 0L,
                mProductFile == null);
        }

        /// <summary>
        /// Subscribes to events at the end, so it runs once per instance; a second call would add
        /// the handlers again and each change would then be handled twice.
        /// </summary>
        protected void Initialize(
            string fileName,
            string fullPath,
            string fullPathEnc,
            long fileSize,
            bool isUserAdded)
        {
            FileName = fileName;
            this.FullPath = fullPath;
            this.FullPathEnc = fullPathEnc;
            IsUserAdded = isUserAdded;
            FileSize = fileSize;

            InitializeEvents();
        }

        protected void InitializeEvents()
        {
            ConnectToPhysicalFileEvents();
            ConnectToProductFileEvents();
        }

        protected void ConnectToPhysicalFileEvents()
        {
            if (mPhysicalFile != null)
            {
                mPhysicalFile.PropertyChanged += this.OnWrappedFilePropertyChangedEventHandler;
                mPhysicalFile.PropertyChanging += this.OnWrappedFilePropertyChangingEventHandler;
            }
        }

        /// <summary>
        /// Counterpart of ConnectToPhysicalFileEvents that removes the same two handlers.
        /// </summary>
        protected void DisconnectFromPhysicalFileEvents()
        {
            if (mPhysicalFile != null)
            {
                mPhysicalFile.PropertyChanged -= this.OnWrappedFilePropertyChangedEventHandler;
                mPhysicalFile.PropertyChanging -= this.OnWrappedFilePropertyChangingEventHandler;
            }
        }

        protected void ConnectToProductFileEvents()
        {
            if (mProductFile != null)
            {
                mProductFile.PropertyChanging += this.OnWrappedFilePropertyChangingEventHandler;
                mProductFile.PropertyChanged += this.OnWrappedFilePropertyChangedEventHandler;
            }
        }

        protected void DisonnectFromProductFileEvents()
        {
            if (mProductFile != null)
            {
                mProductFile.PropertyChanging -= this.OnWrappedFilePropertyChangingEventHandler;
                mProductFile.PropertyChanged -= this.OnWrappedFilePropertyChangedEventHandler;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns -1 when there is no product, for example a user-added file whose physical entry
        /// has no Product.
        /// </summary>
        public long ProductID
        {
            get
            { 
                var product = Product;

                if (product != null)
                {
                    return product.ID;
                }

                return -1;
            }
        }

        /// <summary>
        /// Uses the catalog file's product and falls back to the physical file's product when there
        /// is no catalog file.
        /// </summary>
        public Product Product
        {
            get
            {
                if (mProductFile == null)
                {
                    return mPhysicalFile.Product;
                }

                return mProductFile.Product;
            }
        }

        public ProductFile ProductFile
        {
            get { return mProductFile; }
        }

        public Products_UserItems PhysicalFile
        {
            get { return mPhysicalFile; }
        }

        public string FullPath
        {
            get;
            private set;
        }

        public string FullPathEnc
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            private set;
        }

        public long FileSize
        {
            get;
            private set;
        }

        public bool IsUserAdded
        {
            get;
            private set;
        }

        #endregion

        #region Convenience methods

        /// <summary>
        /// User-added files count as matched. Otherwise this reads the catalog file's current
        /// PhysicalMatch rather than the mPhysicalFile captured at initialization.
        /// </summary>
        public bool IsMatchedToPhysicalFile
        {
            get
            {
                if (IsUserAdded)
                {
                    return true;
                }

                return (mProductFile.PhysicalMatch != null);
            }
        }

        /// <summary>
        /// Non-user-added files need a physical file whose hash equals the catalog hash.
        /// String.Equals compares ordinally and treats two null hashes as equal.
        /// </summary>
        public bool IsLastVersionMatchedToPhysicalFile
        {
            get
            {
                if (IsUserAdded)
                {
                    return true;
                }

                return mPhysicalFile != null && String.Equals(
                    mPhysicalFile.FileHash,
                    mProductFile.FileHash);
            }
        }

        #endregion

        #region IEquatable implementation

        public bool Equals(WebProductFile other)
        {
            // This is required for casting to IEquatable
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return EqualsCore(other);
        }

        /// <summary>
        /// The comparison is chosen by this instance. If it has a catalog file, both sides need
        /// catalog files with the same ID and names equal per FileUtils.EqualFileNames. Otherwise
        /// the physical files' IDs and full paths are compared.
        /// </summary>
        protected bool EqualsCore(WebProductFile other)
        {
            if (mProductFile != null)
            {
                return
                    other.mProductFile != null &&
                    mProductFile.ID == other.mProductFile.ID &&
                    FileUtils.EqualFileNames(mProductFile.FileName, other.mProductFile.FileName);
            }

            return
                other.mPhysicalFile != null &&
                mPhysicalFile.ID == other.mPhysicalFile.ID &&
                FileUtils.EqualFileNames(mPhysicalFile.FullPath, other.mPhysicalFile.FullPath);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Both wrapped objects share this handler, and only a ProductFile change matters. The old
        /// catalog file is unsubscribed here, before the link is replaced, because after the change
        /// mProductFile would already hold the new one and the old handlers could no longer be
        /// removed.
        /// </summary>
        private void OnWrappedFilePropertyChangingEventHandler(object sender, PropertyChangingEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (propertyName == WebProductFileProperties.ProductFile)
            {
                DisonnectFromProductFileEvents();

                OnPropertyChanging(WebProductFileProperties.ProductFile);
                OnPropertyChanging(WebProductFileProperties.IsUserAdded);
                OnPropertyChanging(WebProductFileProperties.IsMatchedToPhysicalFile);
                OnPropertyChanging(WebProductFileProperties.IsLastVersionMatchedToPhysicalFile);
            }
        }

        /// <summary>
        /// Reads the link again from the physical file, recomputes IsUserAdded and subscribes to
        /// the new catalog file if there is one. IsUserAdded has a plain private setter, so the
        /// Changed notifications for it and for the derived properties are raised explicitly here.
        /// </summary>
        private void OnWrappedFilePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (propertyName == WebProductFileProperties.ProductFile)
            {
                mProductFile = mPhysicalFile.ProductFile;
                IsUserAdded = mProductFile == null;

                ConnectToProductFileEvents();

                OnPropertyChanged(WebProductFileProperties.ProductFile);
                OnPropertyChanged(WebProductFileProperties.IsUserAdded);
                OnPropertyChanged(WebProductFileProperties.IsMatchedToPhysicalFile);
                OnPropertyChanged(WebProductFileProperties.IsLastVersionMatchedToPhysicalFile);
            }
        }

        #endregion
    }
}
