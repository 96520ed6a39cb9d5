namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Written from its callers (the storage provider APIs; no part holds it): byte sizes for the
    /// upload paths. A megabyte is 1024 * 1024 bytes, as the callers' comments count it.
    /// </summary>
    internal static class SizeExtensions
    {
        private const long BytesPerMegabyte = 1024 * 1024;

        /// <summary>
        /// Content above 4 MB goes up in chunks/blocks; 4 MB or less in one request.
        /// </summary>
        public static bool IsGreaterThan4MB(this long bytesCount)
        {
            return bytesCount > 4 * BytesPerMegabyte;
        }

        public static int ToMegabytes(this int megabytes)
        {
            return checked((int)(megabytes * BytesPerMegabyte));
        }

        public static int ToGigabytes(this int gigabytes)
        {
            return checked((int)(gigabytes * 1024 * BytesPerMegabyte));
        }
    }
}
