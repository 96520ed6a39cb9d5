/*
 * Holds the stored and the current version numbers, both fixed by the constructor, describing a
 * thumbnail reader version change.
 */
namespace Connecter.Model.FreeImageThumbnailReader
{
    class FreeImageThumbnailReaderVersionChange
    {
        public int OldVersion { get; private set; }
        public int NewVerson { get; private set; }
        public FreeImageThumbnailReaderVersionChange(int oldVersion, int newVersion)
        {
            this.OldVersion = oldVersion;
            this.NewVerson = newVersion;
        }
    }
}
