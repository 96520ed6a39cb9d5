/*
 * Tells whether content lives in a plain file or an archive entry.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    enum FileContentLocationType
    {
        File,
        ArchiveEntry
    }
}
