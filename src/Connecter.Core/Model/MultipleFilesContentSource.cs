/*
 * Wraps one batch of inputs given as base items, file paths, bitmap data or archive entry paths,
 * and records in Type which kind it holds. Each constructor stores its sequence and sets Type. The
 * static For and For... factories and the extension methods only forward to these constructors.
 * Consumers branch on Type or the Is... flags and then read the matching property. Count
 * dispatches on Type to count the active sequence.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    public class MultipleFilesContentSource
    {
        /// <summary>
        /// The three non-archive constructors fill the unused sequences with empty ones, so
        /// enumerating those yields nothing instead of failing.
        /// </summary>
        public MultipleFilesContentSource(IEnumerable<IBaseItem> item)
        {
            Items = item;
            FilePaths = Enumerable.Empty<FilePath>();
            BitmapDataList = Enumerable.Empty<BitmapFromFileData>();
            Type = FileContentSourceType.Item;
        }
        public MultipleFilesContentSource(IEnumerable<FilePath> filePath)
        {
            FilePaths = filePath;
            Items = Enumerable.Empty<IBaseItem>();
            BitmapDataList = Enumerable.Empty<BitmapFromFileData>();
            Type = FileContentSourceType.FilePath;
        }
        public MultipleFilesContentSource(IEnumerable<BitmapFromFileData> bitmapDataList)
        {
            BitmapDataList = bitmapDataList;
            Items = Enumerable.Empty<IBaseItem>();
            FilePaths = Enumerable.Empty<FilePath>();
            Type = FileContentSourceType.Bitmap;
        }
        /// <summary>
        /// Only ArchiveEntries and Type are set here, so Items, FilePaths and BitmapDataList keep
        /// their default null. The other constructors likewise leave ArchiveEntries null, so read a
        /// sequence only after checking Type.
        /// </summary>
        public MultipleFilesContentSource(IEnumerable<ArchiveEntryPath> archiveEntries)
        {
            ArchiveEntries = archiveEntries;
            Type = FileContentSourceType.ArchiveEntry;
        }

        public static MultipleFilesContentSource For(IEnumerable<IBaseItem> items) => ForItems(items);
        public static MultipleFilesContentSource For(IEnumerable<FilePath> filePaths) => ForFilePaths(filePaths);
        /// <summary>
        /// Calls the constructor directly, which gives the same result as ForBitmapDataList.
        /// </summary>
        public static MultipleFilesContentSource For(IEnumerable<BitmapFromFileData> filePaths) => new MultipleFilesContentSource(filePaths);
        public static MultipleFilesContentSource For(IEnumerable<ArchiveEntryPath> archiveEntries) => new MultipleFilesContentSource(archiveEntries);

        public static MultipleFilesContentSource ForItems(IEnumerable<IBaseItem> items) => new MultipleFilesContentSource(items);
        public static MultipleFilesContentSource ForFilePaths(IEnumerable<FilePath> filePaths) => new MultipleFilesContentSource(filePaths);
        public static MultipleFilesContentSource ForBitmapDataList(IEnumerable<BitmapFromFileData> bitmapDataList) => new MultipleFilesContentSource(bitmapDataList);
        public static MultipleFilesContentSource ForArchiveEntries(IEnumerable<ArchiveEntryPath> archiveEntries) => new MultipleFilesContentSource(archiveEntries);

        public bool IsItems => Type == FileContentSourceType.Item;
        public bool IsFilePaths => Type == FileContentSourceType.FilePath;
        public bool IsBitmap => Type == FileContentSourceType.Bitmap;
        public bool IsArchiveEntry => Type == FileContentSourceType.ArchiveEntry;
        /// <summary>
        /// Enumerates the active sequence on every read, so a lazy query passed in runs again each
        /// time. For example, ForFilePaths over three paths sets Type to FilePath, and the second
        /// case returns 3.
        /// </summary>
        public int Count
        {
            get
            {
                switch (Type)
                {
                    case FileContentSourceType.Item:
                        return Items.Count();
                    case FileContentSourceType.FilePath:
                        return FilePaths.Count();
                    case FileContentSourceType.Bitmap:
                        return BitmapDataList.Count();
                    case FileContentSourceType.ArchiveEntry:
                        return ArchiveEntries.Count();
                    // Reached only for a Type value outside the four cases above, and no
                    // constructor here assigns such a value.
                    default:
                        return 0;
                }
            }
        }
        public IEnumerable<IBaseItem> Items { get; private set; }
        public IEnumerable<FilePath> FilePaths { get; private set; }
        public IEnumerable<BitmapFromFileData> BitmapDataList { get; private set; }
        public IEnumerable<ArchiveEntryPath> ArchiveEntries { get; private set; }
        /// <summary>
        /// Has only a private setter and is set once in each constructor, so the kind cannot change
        /// after construction.
        /// </summary>
        public FileContentSourceType Type { get; private set; }
    }
    public static class MultipleFilesContentSourceExtensions
    {
        /// <summary>
        /// The compiler picks the overload from the element type, so a List&lt;FilePath&gt; becomes
        /// a FilePath source.
        /// </summary>
        public static MultipleFilesContentSource ToMultipleFilesContentSource(this IEnumerable<IBaseItem> items) => MultipleFilesContentSource.For(items);
        public static MultipleFilesContentSource ToMultipleFilesContentSource(this IEnumerable<FilePath> filePaths) => MultipleFilesContentSource.For(filePaths);
        public static MultipleFilesContentSource ToMultipleFilesContentSource(this IEnumerable<BitmapFromFileData> dataList) => MultipleFilesContentSource.For(dataList);
        public static MultipleFilesContentSource ToMultipleFilesContentSource(this IEnumerable<ArchiveEntryPath> archiveEntries) => MultipleFilesContentSource.For(archiveEntries);
    }
}
