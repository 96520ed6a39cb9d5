namespace Connecter.Model.Items
{
    /// <summary>
    /// Progress of storing (uploading) a file's content: bytes stored so far of the total.
    /// </summary>
    public sealed class StoreFileContentProgressData
    {
        public long StoredSize { get; private set; }

        public long TotalSize { get; private set; }

        public StoreFileContentProgressData(long storedSize, long totalSize)
        {
            StoredSize = storedSize;
            TotalSize = totalSize;
        }
    }
}
