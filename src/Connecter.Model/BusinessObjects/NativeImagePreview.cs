using System;
using Connecter.IO;
using sybelio.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// The preview an item's own file gives (its embedded thumbnail or the image itself). Two
    /// instances are the same preview when they come from the same file. The owning item places
    /// it after its custom previews through ChangeIndex.
    /// </summary>
    public sealed class NativeImagePreview : NotifyingPropertyChangeObject, INativeImagePreview
    {
        public FilePath FilePath { get; internal set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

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

        public ItemPreviewType Type { get { return ItemPreviewType.Native; } }

        public NativeImagePreview(FilePath filePath, int index, int width, int height)
        {
            FilePath = filePath;
            mIndex = index;
            Width = width;
            Height = height;
        }

        public void ChangeIndex(int newIndex)
        {
            Index = newIndex;
        }

        public bool Equals(IItemPreview other)
        {
            return other != null && other.Type == ItemPreviewType.Native && FilePath == other.FilePath;
        }

        public bool Equals(IImagePreview other)
        {
            return Equals(other as IItemPreview);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IItemPreview);
        }

        public override int GetHashCode()
        {
            return FilePath == null ? 0 : FilePath.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Index}: {FilePath} (native)";
        }
    }
}
