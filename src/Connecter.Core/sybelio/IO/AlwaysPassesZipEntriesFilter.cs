/*
 * Zip entry filter that accepts every entry. The private constructor leaves the shared Instance as
 * the only object of this type.
 */
namespace sybelio.IO
{
    public class AlwaysPassesZipEntriesFilter : IZipEntriesFilter
    {
        public static readonly AlwaysPassesZipEntriesFilter Instance = new AlwaysPassesZipEntriesFilter();

        private AlwaysPassesZipEntriesFilter() { }

        public bool PassesFilter(System.IO.Compression.ZipArchiveEntry entry)
        {
            return true;
        }
    }
}
