using System;
using System.Xml.Serialization;
using Connecter.Model.BusinessObjects;
using System.IO;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Holds one attribute value for an item, keyed by the item's encoded path rather than by an
    /// item ID.
    /// </summary>
    public class ItemAttribute
    {
        /// <summary>
        /// Gets the ID of the ItemAttribute.
        /// </summary>
        public long ID { get; private set; }
        /// <summary>
        /// Gets or sets the UserID of the ItemAttribute.
        /// </summary>
        public long UserID { get; set; }
        
        /// <summary>
        /// Gets the full path of the Item ( =FullPathEnc)
        /// </summary>
        public string FullPath
        {
            // Returns the encoded path, so FullPath and FullPathEnc always match.
            get { return FullPathEnc; }
        }

        /// <summary>
        /// Gets the full path EXTENDED SYNTAX of the Item.
        /// </summary>
        public string FullPathEnc { get; private set; }
        /// <summary>
        /// Gets the name of the ItemAttribute.
        /// </summary>
        public string FileName { get { return System.IO.Path.GetFileName(this.FullPathEnc); } }
        /// <summary>
        /// Gets the EXTENDED SYNTAX DIRECTORY PATH of the item.
        /// </summary>
        public string DirectoryFullPathEnc { get; private set; }
        /// <summary>
        /// Gets the ID of the attribute.
        /// </summary>
        public int Attribute { get; private set; }
        /// <summary>
        /// Gets or sets the value of the Attribute.
        /// </summary>
        public string Value { get; set; }

        private ItemAttributePathChange mPathChange;

        private ItemAttribute() { }
        public static ItemAttribute Create(IBaseItem item, int attributeKey, string attributeValue)
        {
            return Create(item.FilePath, attributeKey, attributeValue);
        }

        private static ItemAttribute Create(FilePath filePath, int attributeKey, string attributeValue)
        {
            return new ItemAttribute()
            {
                Attribute = attributeKey,
                Value = attributeValue,
                FullPathEnc = filePath.FullPathEnc,
                DirectoryFullPathEnc = filePath.DirectoryPath.FullPathEnc
            };
        }

        /// <summary>
        /// True once ChangePath has been called, and it stays true afterwards.
        /// </summary>
        public bool HasChangedPath()
        {
            return mPathChange != null;
        }

        public void ChangePath(FilePath newPath)
        {
            // Only the first change records the old path, so after several moves OldPath is still
            // the path before the first move.
            if (mPathChange == null)
            {
                mPathChange = new ItemAttributePathChange(this.GetFilePath(), this);
            }
            this.FullPathEnc = newPath.FullPathEnc;
            this.DirectoryFullPathEnc = newPath.DirectoryPath.FullPathEnc;
        }

        public FilePath GetFilePath()
        {
            // Passes the encoded path for both the plain and the encoded form, since FullPath
            // returns FullPathEnc.
            return FilePath.Create(FullPath, FullPathEnc);
        }

        public DirectoryPath GetDirectoryPath()
        {
            return DirectoryPath.Create(PathUtil.GetDecodedDirectoryPath(DirectoryFullPathEnc), DirectoryFullPathEnc);
        }

        public ItemAttributePathChange GetPathChange()
        {
            return mPathChange;
        }

        /// <summary>
        /// The copy has no ID, no UserID and no recorded path change, so it behaves as a new,
        /// unmoved attribute.
        /// </summary>
        public ItemAttribute Clone()
        {
            var clonedIA = new ItemAttribute()
            {
                FullPathEnc = this.FullPathEnc,
                DirectoryFullPathEnc = this.DirectoryFullPathEnc,
                Attribute = this.Attribute,
                Value = this.Value
            };

            return clonedIA;
        }

        public ItemAttribute Clone(FilePath newPath)
        {
            return Create(newPath, this.Attribute, this.Value);
        }

        /// <summary>
        /// Keeps the file name and puts it in the given repository; for example a file named a.max
        /// moved to repository D gives D's path plus a.max.
        /// </summary>
        public ItemAttribute CloneForRepository(DirectoryPath repositoryPath)
        {
            var newPath = repositoryPath.GetFilePath(this.FileName);
            return Create(newPath, this.Attribute, this.Value);
        }
    }

    public class ItemAttributePathChange
    {
        public FilePath OldPath { get; private set; }
        public ItemAttribute Attribute { get; private set; }

        public ItemAttributePathChange(FilePath oldPath, ItemAttribute attribute)
        {
            this.OldPath = oldPath;
            this.Attribute = attribute;
        }
    }
}
