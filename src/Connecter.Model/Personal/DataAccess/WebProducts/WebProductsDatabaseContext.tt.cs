/*
 * Opens an Entity Framework ObjectContext over a SQLite database file, using a model whose
 * conceptual, storage and mapping parts are loaded from embedded resources. Each entity set is
 * created on first access and cached in a field, so every later access returns the same ObjectSet.
 * The workspace constructor delegates to the path constructor and then records the workspace. The
 * IWorkspaceDatabaseContext members forward to the ObjectContext's own DetectChanges, SaveChanges
 * and Refresh, and two helpers read or change entries in the ObjectStateManager.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.EntityClient;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Reflection;

using Connecter.Model.BusinessObjects.WebProducts;
using System.Data.SQLite;

namespace Connecter.Personal.DataAccess.WebProducts
{
    public class WebProductsDatabaseContext : ObjectContext, IWorkspaceDatabaseContext
    {
        /// <summary>
        /// Passed to the base constructor as the default container name, so it must match the
        /// entity container name in the loaded model metadata.
        /// </summary>
        public const string ContainerName = "EFWebProductsContainer";
     
        /// <summary>
        /// Backing fields for the set properties below; each stays null until its property is first
        /// read.
        /// </summary>
        private ObjectSet<Product> mProductsSet;
        private ObjectSet<ProductFile> mProductFilesSet;
        private ObjectSet<ProductPreview> mProductPreviewsSet;
        private ObjectSet<ProductAttribute> mProductAttributesSet;
        private ObjectSet<Market> mMarketsSet;
        private ObjectSet<Seller> mSellersSet;
        private ObjectSet<User> mUsersSet;
        private ObjectSet<Category> mCategoriesSet;
        private ObjectSet<DCResourcePackage> mDCResourcePackagesSet;
        private ObjectSet<Connecter.Model.BusinessObjects.WebProducts.Products_UserItems> mProductsUserItemsSet;

        #region ObjectSet Properties
    
        public ObjectSet<Product> Products
        {
            // Created once and then reused; the string is the entity set name and must match the
            // model, or CreateObjectSet throws.
            get  { return  mProductsSet ?? (mProductsSet = CreateObjectSet<Product>("Products")); }
        }       
    
        public ObjectSet<ProductFile> ProductFiles
        {
            get  { return  mProductFilesSet ?? (mProductFilesSet = CreateObjectSet<ProductFile>("ProductFiles")); }
        }        
        
        public ObjectSet<ProductPreview> ProductPreviews
        {
            get  { return  mProductPreviewsSet ?? (mProductPreviewsSet = CreateObjectSet<ProductPreview>("ProductPreviews")); }
        }   
        
        public ObjectSet<ProductAttribute> ProductAttributes
        {
            get  { return  mProductAttributesSet ?? (mProductAttributesSet = CreateObjectSet<ProductAttribute>("ProductAttributes")); }
        }     
    
        public ObjectSet<Market> Markets
        {
            get  { return  mMarketsSet ?? (mMarketsSet = CreateObjectSet<Market>("Markets")); }
        }
    
        public ObjectSet<Seller> Sellers
        {
            get  { return  mSellersSet ?? (mSellersSet = CreateObjectSet<Seller>("Sellers")); }
        }
    
        public ObjectSet<User> Users
        {
            get  { return  mUsersSet ?? (mUsersSet = CreateObjectSet<User>("Users")); }
        }
    
        public ObjectSet<Category> Categories
        {
            get  { return  mCategoriesSet ?? (mCategoriesSet = CreateObjectSet<Category>("Categories")); }
        }        

        public ObjectSet<DCResourcePackage> DCResourcePackages
        {
            get { return mDCResourcePackagesSet ?? (mDCResourcePackagesSet = CreateObjectSet<DCResourcePackage>("DCResourcePackages")); }
        }

        public ObjectSet<Products_UserItems> Products_UserItems
        {
            get { return mProductsUserItemsSet ?? (mProductsUserItemsSet = CreateObjectSet<Products_UserItems>("Products_UserItems")); }
        }

        #endregion

        /// <summary>
        /// Stays null when the context is built from a plain path; only the workspace constructor
        /// sets it.
        /// </summary>
        public object Workspace
        {
            get;
            private set;
        }

        #region Constructors

        /// <summary>
        /// Initializes a new WebProductsDatabaseContext object for the web products database of the given workspace.
        /// </summary>
        public WebProductsDatabaseContext(IPersonalWebProductsWorkspace workspace)
            : this(workspace.WebProductsDatabasePath.FullPath)
        {
            // Runs after the path constructor has finished, so the connection and options are
            // already in place.
            this.Workspace = workspace;
        }

        public WebProductsDatabaseContext(string dblocation)
            : base(CreateConnection(dblocation), WebProductsDatabaseContext.ContainerName)
        {

            // With lazy loading off, navigation properties are filled only when loaded explicitly
            // or through Include, even though proxies are still created.
            this.ContextOptions.LazyLoadingEnabled = false;
            this.ContextOptions.ProxyCreationEnabled = true;
        }

        private static EntityConnection CreateConnection(string dblocation)
        {
            // The three model parts are resolved against the assembly passed to the
            // MetadataWorkspace below.
            string[] metadata = new []
             { 
                 "res://*/WebProducts.EFWebProductsDatabaseModel.csdl", 
                 "res://*/WebProducts.EFWebProductsDatabaseModel.ssdl", 
                 "res://*/WebProducts.EFWebProductsDatabaseModel.msl" 
             };

            MetadataWorkspace workspace = new MetadataWorkspace(metadata, new[] {typeof(WebProductsDatabaseContext).Assembly});

            SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder();
            sb.DataSource = dblocation;
            // SQLite does not enforce foreign key constraints unless this option is set on the
            // connection.
            sb.ForeignKeys = true;
            string connectionString = sb.ConnectionString;

            SQLiteConnection sqlConnection = new SQLiteConnection(connectionString, true);

            // Combines the model metadata with the store connection; the base ObjectContext is
            // built on this connection.
            EntityConnection entityConnection = new EntityConnection(workspace, sqlConnection);
            
            return entityConnection;
        }
        #endregion

        public IEnumerable<object> GetEntitiesWithState(EntityState entityState)
        {
            // Relationship entries have no Entity, so nulls are filtered out; ToArray takes a
            // snapshot so that later state changes cannot disturb the caller's enumeration.
            return ObjectStateManager.GetObjectStateEntries(entityState).Select(e => e.Entity).Where(e => e != null).ToArray();
        }

        public void ChangeObjectState(object entity, EntityState entityState)
        {
            this.ObjectStateManager.ChangeObjectState(entity, entityState);
        }

        #region IWorkspaceDatabaseContext Members

        /// <summary>
        /// Explicit interface members are reachable only through an IWorkspaceDatabaseContext
        /// reference, and each one forwards to the ObjectContext method of the same name.
        /// </summary>
        void IWorkspaceDatabaseContext.DetectChanges()
        {
            this.DetectChanges();
        }

        int IWorkspaceDatabaseContext.SaveChanges()
        {
            return this.SaveChanges();
        }

        /// <summary>
        /// The RefreshMode decides whether store values overwrite the entities in c or whether
        /// client changes are kept.
        /// </summary>
        void IWorkspaceDatabaseContext.Refresh(RefreshMode a, System.Collections.IEnumerable c)
        {
            this.Refresh(a, c);
        }

        #endregion
    }
}
