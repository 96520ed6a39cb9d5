/*
 * Entity Framework context over a SQLite file that holds cached material preview images in the
 * PreviewThumbnails table. Each instance opens its own connection to the given path. The Add and
 * Remove overloads only stage changes, so a caller must call SaveChanges before disposing the
 * context for anything to be written. Lookups by material file match the stored encoded path and
 * are materialized at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.SQLite;
using Connecter.IO;

namespace Connecter.DataAccess.Cache
{
    internal class MaterialPreviewsDatabaseContext : DbContext
    {
        public IQueryable<MatMaterialPreviewThumbnail> PreviewThumbnails
        {
            get { return this.Set<MatMaterialPreviewThumbnail>(); }
        }

        /// <summary>
        /// The final true gives the context ownership of the connection, so disposing the context
        /// also closes it.
        /// </summary>
        public MaterialPreviewsDatabaseContext(string databaseFullPath)
            : base(new SQLiteConnection(string.Format("Data Source={0};Version=3", databaseFullPath), true),
            true) //do create a new database
        {
            // A null initializer stops Entity Framework from creating or checking the schema, so
            // the table must already exist in the file.
            Database.SetInitializer<MaterialPreviewsDatabaseContext>(null);
            this.Configuration.LazyLoadingEnabled = false;
            this.Configuration.ProxyCreationEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MatMaterialPreviewThumbnail>()
              .HasKey(e => e.ID)
              .ToTable("PreviewThumbnails");
        }

        public void Add(MatMaterialPreviewThumbnail preview)
        {
            Set<MatMaterialPreviewThumbnail>().Add(preview);
        }

        public void Remove(MatMaterialPreviewThumbnail preview)
        {
            Set<MatMaterialPreviewThumbnail>().Remove(preview);
        }

        public void Add(IEnumerable<MatMaterialPreviewThumbnail> previews)
        {
            foreach (var preview in previews)
            {
                Set<MatMaterialPreviewThumbnail>().Add(preview);
            }
        }

        public void Remove(IEnumerable<MatMaterialPreviewThumbnail> previews)
        {
            foreach (var preview in previews)
            {
                Set<MatMaterialPreviewThumbnail>().Remove(preview);
            }
        }

        public IEnumerable<MatMaterialPreviewThumbnail> GetPreviewThumbnailsForMatFile(FilePath filePath)
        {
            return PreviewThumbnails.Where(t => t.MatFileFullPathEnc == filePath.FullPathEnc).ToArray();
        }
    }
}
