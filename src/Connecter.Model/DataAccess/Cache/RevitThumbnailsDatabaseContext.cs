/*
 * Caches family type preview images per item in a SQLite table through Entity Framework. The
 * provider class opens a fresh context for each call and disposes it before returning, so query
 * results are copied into arrays while the connection is still open. Writing turns each preview's
 * bitmap into image bytes and can first clear the item's earlier rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.SQLite;
using Connecter.IO;

namespace Connecter.DataAccess.Cache
{
    internal class RevitThumbnailsDatabaseContext : DbContext
    {
        public IQueryable<FamilyTypePreviewThumbnail> FamilyTypeThumbnails
        {
            get { return this.Set<FamilyTypePreviewThumbnail>(); }
        }

        public RevitThumbnailsDatabaseContext(string databaseFullPath)
            : base(new SQLiteConnection(string.Format("Data Source={0};Version=3", databaseFullPath), true),
            true) //do create a new database
        {
            // Without an initializer nothing creates the table; it must already be in the file.
            Database.SetInitializer<RevitThumbnailsDatabaseContext>(null);
            this.Configuration.LazyLoadingEnabled = false;
            this.Configuration.ProxyCreationEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<FamilyTypePreviewThumbnail>()
              .HasKey(e => e.ID)
              .ToTable("FamilyTypePreviewThumbnails");
        }

        public IEnumerable<FamilyTypePreviewThumbnail> GetPreviewThumbnails(long itemID)
        {
            // ToArray runs the query now; the provider disposes this context right after, and a
            // deferred query would then have no open connection.
            return FamilyTypeThumbnails.Where(e => e.ItemID == itemID).ToArray();
        }

        public void Add(IEnumerable<FamilyTypePreviewThumbnail> thumbnails)
        {
            foreach (var thumb in thumbnails)
            {
                Set<FamilyTypePreviewThumbnail>().Add(thumb);
            }
        }
    }

    

    internal class CachedRevitThumbnailsDataProvider
    {
        private readonly FilePath mRevitThumbnailsDatabaseFilePath;

        public CachedRevitThumbnailsDataProvider(FilePath revitThumbnailsDatabaseFilePath)
        {
            mRevitThumbnailsDatabaseFilePath = revitThumbnailsDatabaseFilePath;
        }

        public IEnumerable<FamilyTypePreviewThumbnail> GetCachedFamilyTypesThumbnails(long itemID)
        {
            using (var context = new RevitThumbnailsDatabaseContext(mRevitThumbnailsDatabaseFilePath.FullPath))
            {
                return context.GetPreviewThumbnails(itemID);
            }
        }

        public void AddFamilyTypeThumbnails(long itemID, IEnumerable<Connecter.Model.FamilyPreviewData> previews, bool removePrevious)
        {
            using (var context = new RevitThumbnailsDatabaseContext(mRevitThumbnailsDatabaseFilePath.FullPath))
            {
                if (removePrevious)
                {
                    // This DELETE runs at once against the database, apart from SaveChanges; with
                    // itemID 7 and removePrevious true, all rows of item 7 go and only the new
                    // previews remain, while false appends and may leave two rows for the same
                    // type name.
                    context.Database.ExecuteSqlCommand("DELETE FROM FamilyTypePreviewThumbnails WHERE ItemID =={0}", itemID);
                }

                // The Select is lazy, so each CreateThumbnail call, including the bitmap encoding,
                // happens while Add enumerates it.
                context.Add(previews.Select(p => CreateThumbnail(itemID, p)));
                context.SaveChanges();
            }
        }

        private FamilyTypePreviewThumbnail CreateThumbnail(long itemID, Connecter.Model.FamilyPreviewData previewData)
        {
            // ID stays unset; Entity Framework by convention treats a single numeric key as
            // generated by the store.
            return new FamilyTypePreviewThumbnail()
            {
                ItemID = itemID,
                FamilyTypeName = previewData.FamilyTypeName,
                Data = previewData.BitmapSource.GetImageData(BitmapSourceSaveQuality.High)
            };
        }
    }
}
