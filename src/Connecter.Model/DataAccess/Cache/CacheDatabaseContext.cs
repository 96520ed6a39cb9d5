using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using Connecter.Model.BusinessObjects.Cache;
using Connecter.IO;
using System.Data.SQLite;

namespace Connecter.DataAccess.Cache
{
    /// <summary>
    /// Cache database context - a SQLiteConnection to a sqlite db file, provides query, insert, remove functionalities. 
    /// </summary>
    internal class CacheDatabaseContext : DbContext 
    {
        /// <summary>
        /// Reaches the underlying ObjectContext state manager, which DbContext does not expose
        /// directly; used by DetachObject.
        /// </summary>
        private ObjectStateManager ObjectStateManager
        {
            get
            {
                return ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager;
            }
        }


        public IQueryable<CacheItem> CacheItems
        {
            get { return Set<CacheItem>(); }
        }

        public IQueryable<CachePreview> CachePreviews
        {
            get { return Set<CachePreview>(); }
        }

        public IQueryable<CacheItemAttribute> CacheItemsAttributes
        {
            get { return Set<CacheItemAttribute>(); }
        }

       

        /// <summary>
        /// Passing true for both the connection's and the context's ownership flag means disposing
        /// the context also closes and disposes the SQLite connection.
        /// </summary>
        public CacheDatabaseContext(string databaseFullPath)
            : base(new SQLiteConnection(string.Format("Data Source={0};Version=3", databaseFullPath), true), true)
        {
            // A null initializer stops Entity Framework from creating or checking the schema, so
            // the tables Items, Previews and ItemAttributes must already exist in the file.
            Database.SetInitializer<CacheDatabaseContext>(null);
            // With lazy loading and proxies off, navigation collections are filled only through
            // Include; callers that skip it see empty or null Previews and ItemAttributes.
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {          
            modelBuilder.Entity<CacheItem>()
                .ToTable("Items")
                .HasKey(e => e.ID)
                .Ignore(e => e.ShouldSkipPreview);

            modelBuilder.Entity<CachePreview>()
               .ToTable("Previews")
               .HasKey(e => e.ID);

            modelBuilder.Entity<CacheItemAttribute>()
               .ToTable("ItemAttributes")
               .HasKey(e => e.ID);

        }

        public bool HasCachePreviewForFilrWithPath(FilePath filePath)
        {
            // The match is on the stored encoded path, so the FilePath must produce the same
            // FullPathEnc as when the item was cached.
            var item = CacheItems.Include("Previews").FirstOrDefault(i => i.FullPathEnc.Equals(filePath.FullPathEnc));
            
            if (item != null && item.Previews.Count > 0)
                return true;
            else
                return false;
        }

        public CacheItem GetCacheItem(FilePath filePath, bool includePreviews)
        {
            if (includePreviews)
            {
                // Previews are loaded only when asked for; attributes are loaded in both branches.
                return CacheItems
                        .Include("Previews")
                        .Include("ItemAttributes")
                        .FirstOrDefault(item => item.FullPathEnc.Equals(filePath.FullPathEnc));
            }
            else
            {
                return CacheItems
                        .Include("ItemAttributes")
                        .FirstOrDefault(item => item.FullPathEnc.Equals(filePath.FullPathEnc));
            }
        }

        public CachePreview GetCachePreviewByID(long id) 
        {
            CachePreview preview = CachePreviews
                                    .Include("Item")
                                    .FirstOrDefault(p => p.ID == id); // database find
         
            return preview;
        }

        public CachePreview GetCachePreviewByFilePath(FilePath filePath)
        {
            CachePreview preview = CachePreviews
                                    .Include("Item")
                                    .FirstOrDefault(p => p.Item.FullPathEnc.Equals(filePath.FullPathEnc)); // database find

            return preview;
        }

        /// <summary>
        /// Attaches the specified object to the context.
        /// </summary>
        /// <typeparam name="T">Type of the object to attach</typeparam>
        /// <param name="obj">Object instance to attach</param>
        public void AttachObject<T>(T obj) where T : class
        {
            Set<T>().Attach(obj);
        }

        /// <summary>
        /// Adds the specified object to the context.
        /// </summary>
        /// <typeparam name="T">Type of the object to add.</typeparam>
        /// <param name="obj">Object instance to add.</param>
        public void AddObject<T>(T obj) where T : class
        {
            Set<T>().Add(obj);
        }

        /// <summary>
        /// Deletes the specified object from the context.
        /// </summary>
        /// <typeparam name="T">Type of the object to delete</typeparam>
        /// <param name="obj">Object instance to delete</param>
        public void DeleteObject<T>(T obj) where T : class
        {
            var dbSet = Set<T>();
            dbSet.Remove(obj);
        }

        /// <summary>
        /// Detaches the specified object from the context.
        /// </summary>
        /// <typeparam name="T">Type of the object to detach.</typeparam>
        /// <param name="obj">Object instance to detach.</param>
        public void DetachObject<T>(T obj) where T : class
        {
            // Detaching stops tracking, so later changes to obj are not saved until it is attached
            // again.
            ObjectStateManager.ChangeObjectState(obj, System.Data.Entity.EntityState.Detached);
        }

        public void DeletePreviews(CacheItem item)
        {
            // Remove also removes the preview from item.Previews through relationship fix-up, so
            // the list is walked from the end to keep the remaining indices valid.
            for (int i = item.Previews.Count - 1; i >= 0; i--)
            {
                DeleteObject<CachePreview>(item.Previews[i]);
            }
        }

        public void DeleteAttributes(CacheItem item) 
        {
            for (int i = item.ItemAttributes.Count - 1; i >= 0; i--)
            {
                DeleteObject<CacheItemAttribute>(item.ItemAttributes[i]);
            }
        }

        public void DeletePreviewsForItem(CacheItem item)
        { 
            // get all Previews that reference item
            IEnumerable<long> idsOfPreviewsThatReferenceItem = ExecuteSqlQuery<long>("SELECT ID FROM Previews WHERE Item_ID = " + item.ID);

            // Runs one DELETE per preview ID; with no matching previews nothing is executed.
            foreach (long idOfPreviewThatReferencesItem in idsOfPreviewsThatReferenceItem)
            {
                // delete previes 
                string sqlStatement = "DELETE FROM Previews WHERE ID = " + idOfPreviewThatReferencesItem;
                ExecuteSqlCommand (sqlStatement);
            }
        }

        public CachePreview GetOrCreateCachePreviewFor(string itemFullPathEnc)
        {
            // The item is read without tracking, so a preview built here is not attached; the
            // caller has to add it for it to be saved.
            CacheItem item = CacheItems
                                .AsNoTracking()
                                .Include("Previews")
                                .FirstOrDefault(i => i.FullPathEnc ==  itemFullPathEnc);

            // An unknown path gets a new, unsaved item with the minimum date and zero size, so any
            // stored file compares as changed.
            if (item == null) // seems we are trying to create preview for non-existent file!         
                item = new CacheItem { FullPathEnc=itemFullPathEnc , LastWriteTime=DateTime.MinValue, FileSize=0  };
            
            // Only the first preview is used, as each item is expected to hold one.
            CachePreview cachedPreview = item.Previews.FirstOrDefault(); // pattern is one preview per item

            if (cachedPreview == null) // item has no previews so far, let's create one
            {
                cachedPreview = new CachePreview();
                cachedPreview.Item = item;

                // New previews start at 100 by 100.
                cachedPreview.Width = 100;
                cachedPreview.Height = 100;

            }

            return cachedPreview;
        }

        public long GetPreviewThumbnailID(string fileFullPathEnc)
        {
            // Returns 0 both when no preview exists and when it has no thumbnail, so 0 cannot be
            // told apart from a missing thumbnail.
            CachePreview preview = CachePreviews.FirstOrDefault(p => p.Item.FullPathEnc == fileFullPathEnc);
            if (preview != null && preview.Thumbnail_ID != null)
            {
                return (long)preview.Thumbnail_ID;
            }
            else
            {
                return 0;
            }
        }

        public IEnumerable<T1> ExecuteSqlQuery<T1>(string p)
        {
            // The raw query runs lazily, each time the result is enumerated, not here.
            return this.Database.SqlQuery<T1>(p);
        }

        public int ExecuteSqlCommand(string commandText, params object[] parameters)
        {
            return Database.ExecuteSqlCommand(commandText, parameters);
        }

    }
}
