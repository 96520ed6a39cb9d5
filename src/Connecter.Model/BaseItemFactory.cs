/*
 * Builds BaseItem objects, each pairing a file path with an optional stored item entity, a file
 * description and format-specific data. The entry points differ in where the path and file info
 * come from: a stored entity, a bare path or an existing file info. Where the caller supplies no
 * file info, it is looked up through the injected file system. Every entry point except the
 * unchecked one ends in CreateBaseItemCore, which sets the missing flag from the file info.
 */
using System.Runtime.CompilerServices;
using sybelio.IO;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.Cache;

namespace Connecter.Model
{
    public class BaseItemFactory
    {
        /// <summary>
        /// Used both for file info lookups and handed on to every FileDescription created here.
        /// </summary>
        private readonly IFileSystem mFileSystem;

        public BaseItemFactory(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public BaseItem CreateBaseItemWithoutIsMissingInFSCheck(ItemEntity item)
        {
            FilePath filePath = item.GetFilePath();
            // No file info is passed, so the description is built without touching the file system
            // and the missing flag is left at its default.
            return new(filePath, item, new FileDescription(mFileSystem, filePath, null), CreateFileFormatData(filePath));
        }
        
        public BaseItem CreateBaseItemFromItem(ItemEntity item)
        {
            // The lookup uses the entity's FullPath, while the item's own path comes from
            // GetFilePath in the overload.
            IFileInfo fileInfo = mFileSystem.GetFileInfo(item.FullPath);
            return CreateBaseItemFromItem(item, fileInfo);
        }

        public BaseItem CreateBaseItemFromItem(ItemEntity item, IFileInfo fileInfo) => CreateBaseItemCore(item.GetFilePath(), fileInfo, item);

        public BaseItem CreateBaseItemFor(FilePath filePath)
        {
            IFileInfo fileInfo = mFileSystem.GetFileInfo(filePath.FullPath);
            return CreateBaseItemCore(filePath, fileInfo, null);
        }

        public BaseItem CreateBaseItemFromFileInfo(IFileInfo fileInfo)
        {
            // The item's path is derived from the file info's full name, so both always describe
            // the same file.
            return CreateBaseItemCore(fileInfo.FullName.ToFilePath(), fileInfo, null);
        }

        private BaseItem CreateBaseItemCore(FilePath filePath, IFileInfo fileInfo, ItemEntity? itemEntity)
        {
            string extension = fileInfo.Extension;
            string path = fileInfo.FullName;
            
            // The missing flag is the negation of Exists, so an item is still built when no file
            // is present at the path.
            var result = new BaseItem(filePath,
                                      itemEntity,
                                      new FileDescription(mFileSystem, filePath, fileInfo),
                                      CreateFileFormatData(filePath))
                         { IsFileMissingInFS = !fileInfo.Exists };

            return result;
        }

        private static FileFormatData CreateFileFormatData(FilePath filePath)
        {
            // Format data is chosen by extension only; any other extension gets the shared empty
            // instance.
            if (filePath.FileExtension.IsMax())
                return new MaxFileFormatData();
            if (filePath.FileExtension.IsC4D())
                return new C4dFileFormatData();
            // Both Revit extensions map to the same format data type.
            if (filePath.FileExtension.IsRFA() ||
                   filePath.FileExtension.IsRVT())
                return new RevitFileFormatData();

            return FileFormatData.Empty;
        }
    }
}
