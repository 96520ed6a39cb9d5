/*
 * Wraps the target of a tool as either an item or a bare file path, and records which constructor
 * was used in Type. GetTargetFilePath resolves the path for either kind, and
 * IsForTargetWithFilePath tests a path against it. Item.FilePath is read at call time, not stored.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
    public class CommonToolContext
    {
        public static CommonToolContext ForItem(IBaseItem item)
        {
            return new CommonToolContext(item);
        }
        
        public static CommonToolContext ForFilePath(FilePath filePath)
        {
            return new CommonToolContext(filePath);
        }

        public IBaseItem Item { get; private set; }
        public FilePath FilePath { get; private set; }

        public bool IsItem
        {
            get { return Item != null; }
        }

        /// <summary>
        /// IsNotNullOrEmpty means an empty path reports false here, even when Type is File.
        /// </summary>
        public bool IsFilePath
        {
            get { return FilePath.IsNotNullOrEmpty(); }
        }

        public CommonToolContextType Type { get; private set; }

        public CommonToolContext(IBaseItem item)
        {
            Item = item;
            Type = CommonToolContextType.Item;
        }

        public CommonToolContext(FilePath filePath)
        {
            FilePath = filePath;
            Type = CommonToolContextType.File;
        }

        /// <summary>
        /// Only the two constructors set Type, so null is returned only for some other Type value.
        /// </summary>
        public FilePath GetTargetFilePath()
        {
            switch (Type)
            {
                case CommonToolContextType.Item:
                return Item.FilePath;
                case CommonToolContextType.File:
                return FilePath;
                default:
                return null;
            }
        }

        /// <summary>
        /// Chooses the branch by whether Item is non-null, not by Type, and compares with the ==
        /// operator of FilePath.
        /// </summary>
        public bool IsForTargetWithFilePath(FilePath filePath)
        {
            if (IsItem)
            {
                return Item.FilePath == filePath;
            }
            else
            {
                return FilePath == filePath;
            }
        }
    }
}
