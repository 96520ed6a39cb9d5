/*
 * Describes what a lightbox shows: each constructor stores exactly one source (file data, web
 * product, item, bitmap or archive entry path) and sets Type to match, leaving the other source
 * properties at their defaults. Consumers should check Type before reading a source property.
 */
using System;
using Connecter.Components.Lightbox;
using Connecter.Model.BusinessObjects;
using System.Collections.Immutable;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.ViewModels.Lightbox
{
    class LightboxContext
    {
        public IBaseItem Item { get; private set; }
        public IWebProduct WebProduct { get; private set; }
        public LightboxFileData FileData { get; private set; }
        public BitmapFromFileData BitmapData { get; private set; }
        public ArchiveEntryPath ArchiveEntryPath { get; private set; }

        /// <summary>
        /// Names which single source property was filled in; like the sources, it has a private
        /// setter and cannot change after construction.
        /// </summary>
        public LightboxContextType Type { get; private set; }

        /// <summary>
        /// Empty context with Type None and every source property left at its default.
        /// </summary>
        public LightboxContext()
        {
            this.Type = LightboxContextType.None;
        }

        public LightboxContext(LightboxFileData fileData)
        {
            this.FileData = fileData;
            this.Type = LightboxContextType.File;
        }

        public LightboxContext(IWebProduct webProduct)
        {
            this.WebProduct = webProduct;
            this.Type = LightboxContextType.WebProduct;
        }

        public LightboxContext(IBaseItem item)
        {
            this.Item = item;
            this.Type = LightboxContextType.Item;
        }

        public LightboxContext(BitmapFromFileData bitmapData)
        {
            this.BitmapData = bitmapData;
            this.Type = LightboxContextType.Bitmap;
        }

        public LightboxContext(ArchiveEntryPath archiveEntryPath)
        {
            this.ArchiveEntryPath = archiveEntryPath;
            this.Type = LightboxContextType.ArchiveEntry;
        }
    }
}
