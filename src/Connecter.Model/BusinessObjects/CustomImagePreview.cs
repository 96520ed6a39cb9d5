using System;
using System.Collections.Generic;
using Connecter.IO;
using sybelio.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// A user-supplied preview of a catalogued item, made from its stored PreviewEntity. Two
    /// instances are the same preview when their Guids match. Path and position changes made
    /// with a transaction register undo data so RevertChanges can restore them.
    /// </summary>
    public sealed class CustomImagePreview : NotifyingPropertyChangeObject, ICustomImagePreview, ITransactionalObject
    {
        public long ID { get; private set; }
        public Guid Guid { get; private set; }
        public string LocalFileNameEnc { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        private FilePath mFilePath;
        public FilePath FilePath
        {
            get { return mFilePath; }
            private set
            {
                if (mFilePath == value)
                    return;

                OnPropertyChanging(nameof(FilePath));
                mFilePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        private int mIndex;
        public int Index
        {
            get { return mIndex; }
            private set
            {
                if (mIndex == value)
                    return;

                OnPropertyChanging(nameof(Index));
                mIndex = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        public ItemPreviewType Type { get { return ItemPreviewType.Custom; } }

        /// <summary>
        /// An empty local file name means the image is only referenced at its original path.
        /// </summary>
        public bool IsImageStoredInWorkspace { get { return !String.IsNullOrEmpty(LocalFileNameEnc); } }

        public CustomPreviewStorageLocation StorageLocation
        {
            get { return IsImageStoredInWorkspace ? CustomPreviewStorageLocation.Workspace : CustomPreviewStorageLocation.FileSystem; }
        }

        public CustomImagePreview(long id, Guid guid, FilePath filePath, string localFileNameEnc, int width, int height, int index)
        {
            ID = id;
            Guid = guid;
            mFilePath = filePath;
            LocalFileNameEnc = localFileNameEnc;
            Width = width;
            Height = height;
            mIndex = index;
        }

        public void ChangeFilePath(ITransaction transaction, FilePath newFilePath)
        {
            if (FilePath == newFilePath)
                return;

            if (transaction != null)
                transaction.RegisterChange(this, PropertyChange.Create(this, nameof(FilePath), FilePath));

            FilePath = newFilePath;
        }

        public void ChangeIndex(ITransaction transaction, int newIndex)
        {
            if (Index == newIndex)
                return;

            if (transaction != null)
                transaction.RegisterChange(this, PropertyChange.Create(this, nameof(Index), Index));

            Index = newIndex;
        }

        void ITransactionalObject.RevertChanges(IReadOnlyList<object> changes)
        {
            // Newest first, so each step restores the state the one before it left behind.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                var change = changes[i] as PropertyChange;
                if (change != null)
                    change.Apply();
            }
        }

        public bool Equals(ICustomImagePreview other)
        {
            return other != null && Guid == other.Guid;
        }

        public bool Equals(IItemPreview other)
        {
            return Equals(other as ICustomImagePreview);
        }

        public bool Equals(IImagePreview other)
        {
            return Equals(other as ICustomImagePreview);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ICustomImagePreview);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Index}: {FilePath}";
        }
    }
}
