/*
 * Describes where a file's content comes from: an IBaseItem, a file path, an in-memory bitmap with
 * a file name, or an entry inside an archive. Each constructor fills one of the four source
 * properties and sets Type to match. The other three stay at their default values, and private
 * setters keep the case fixed after construction. Callers check Type or an Is property first, then
 * read the matching property. The static factories and the extension methods all end in the same
 * four constructors.
 */
using System;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public class FileContentSource
    {
        //STATIC

        public static FileContentSource For(IBaseItem item)
        {
            return new FileContentSource(item);
        }

        public static FileContentSource For(FilePath filePath)
        {
            return new FileContentSource(filePath);
        }

        public static FileContentSource For(BitmapFromFileData data)
        {
            return new FileContentSource(data);
        }

        public static FileContentSource For(ArchiveEntryPath archiveEntryPath)
        {
            return new FileContentSource(archiveEntryPath);
        }

        public static FileContentSource ForItem(IBaseItem item)
        {
            return new FileContentSource(item);
        }

        public static FileContentSource ForFilePath(FilePath filePath)
        {
            return new FileContentSource(filePath);
        }

        public static FileContentSource ForBitmap(BitmapFromFileData data)
        {
            return new FileContentSource(data);
        }

        /// <summary>
        /// Wraps the bitmap and name into a BitmapFromFileData first, so the result is the same
        /// Bitmap case the other bitmap overloads produce.
        /// </summary>
        public static FileContentSource ForBitmap(BitmapSource bitmap, FileName fileName)
        {
            return new FileContentSource(new BitmapFromFileData(bitmap, fileName));
        }

        public static FileContentSource ForArchiveEntry(ArchiveEntryPath archiveEntryPath)
        {
            return new FileContentSource(archiveEntryPath);
        }

        //PROPERTIES

        public bool IsItem
        {
            // Each Is property compares Type alone. Since every constructor sets one of the four
            // values, exactly one of them is true for any instance.
            get { return this.Type == FileContentSourceType.Item; }
        }

        public bool IsFilePath
        {
            get { return this.Type == FileContentSourceType.FilePath; }
        }

        public bool IsBitmap
        {
            get { return this.Type == FileContentSourceType.Bitmap; }
        }

        public bool IsArchiveEntry
        {
            get { return this.Type == FileContentSourceType.ArchiveEntry; }
        }

        public IBaseItem Item { get; private set; }

        public FilePath FilePath { get; private set; }

        public BitmapFromFileData BitmapData { get; private set; }

        public ArchiveEntryPath ArchiveEntryPath { get; private set; }

        /// <summary>
        /// Type is set by the constructor, not inferred from which property is non-null. A null
        /// argument still yields that case: For((IBaseItem)null) has IsItem true and a null Item.
        /// </summary>
        public FileContentSourceType Type { get; private set; }

        //CONSTRUCTORS

        public FileContentSource(IBaseItem item)
        {
            Item = item;
            Type = FileContentSourceType.Item;
        }

        public FileContentSource(FilePath filePath)
        {
            FilePath = filePath;
            Type = FileContentSourceType.FilePath;
        }

        public FileContentSource(BitmapFromFileData bitmapData)
        {
            BitmapData = bitmapData;
            Type = FileContentSourceType.Bitmap;
        }

        public FileContentSource(ArchiveEntryPath archiveEntryPath)
        {
            ArchiveEntryPath = archiveEntryPath;
            Type = FileContentSourceType.ArchiveEntry;
        }
    }

    public static class FileContentSourceExtensions
    {
        /// <summary>
        /// These extensions only forward to FileContentSource.For, so item.ToFileContentSource()
        /// builds the same case as FileContentSource.For(item).
        /// </summary>
        public static FileContentSource ToFileContentSource(this IBaseItem item)
        {
            return FileContentSource.For(item);
        }

        public static FileContentSource ToFileContentSource(this FilePath filePath)
        {
            return FileContentSource.For(filePath);
        }

        public static FileContentSource ToFileContentSource(this BitmapFromFileData data)
        {
            return FileContentSource.For(data);
        }

        public static FileContentSource ToFileContentSource(this ArchiveEntryPath archiveEntry)
        {
            return FileContentSource.For(archiveEntry);
        }
    }
}
