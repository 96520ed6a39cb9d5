namespace Connecter
{
    /// <summary>
    /// Outcome of reading metadata from a file stored in the workspace: the status and the value
    /// read (or the fallback value given when none could be read).
    /// </summary>
    public sealed class ReadMetadataFromFileResult<T>
    {
        public ReadMetadataFromFileStatus Status { get; private set; }

        public T Value { get; private set; }

        public bool IsSuccessful => Status == ReadMetadataFromFileStatus.Successful;

        public ReadMetadataFromFileResult(ReadMetadataFromFileStatus status, T value)
        {
            Status = status;
            Value = value;
        }

        public static ReadMetadataFromFileResult<T> Successful(T value) => new ReadMetadataFromFileResult<T>(ReadMetadataFromFileStatus.Successful, value);

        public static ReadMetadataFromFileResult<T> NotAvailable(T fallbackValue) => new ReadMetadataFromFileResult<T>(ReadMetadataFromFileStatus.NotAvailable, fallbackValue);

        public static ReadMetadataFromFileResult<T> FileContentNotAvailableOnDisk(T fallbackValue) => new ReadMetadataFromFileResult<T>(ReadMetadataFromFileStatus.FileContentNotAvailableOnDisk, fallbackValue);
    }

    /// <summary>
    /// Factory methods inferring the value type.
    /// </summary>
    public static class ReadMetadataFromFileResult
    {
        public static ReadMetadataFromFileResult<T> Successful<T>(T value) => ReadMetadataFromFileResult<T>.Successful(value);

        public static ReadMetadataFromFileResult<T> NotAvailable<T>(T fallbackValue) => ReadMetadataFromFileResult<T>.NotAvailable(fallbackValue);

        public static ReadMetadataFromFileResult<T> FileContentNotAvailableOnDisk<T>(T fallbackValue) => ReadMetadataFromFileResult<T>.FileContentNotAvailableOnDisk(fallbackValue);
    }
}
