/*
 * Decides for each ZipArchiveEntry whether it passes the filter.
 */
using System.IO.Compression;

namespace sybelio.IO
{
    public interface IZipEntriesFilter
    {
        bool PassesFilter(ZipArchiveEntry entry);
    }
}
