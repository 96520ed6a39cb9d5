/*
 * Event published after the thumbnail reader's startup. VersionChange is null when stored and
 * current versions matched, and HasVersionChanged then reports false.
 */
namespace Connecter.Model.FreeImageThumbnailReader
{
    class FreeImageThumbnailReaderInitialized : IDomainEvent
    {
        public bool HasVersionChanged
        {
            get
            {
                return this.VersionChange != null;                
            }
        }

        public FreeImageThumbnailReaderVersionChange VersionChange { get; private set; }

        public FreeImageThumbnailReaderInitialized(FreeImageThumbnailReaderVersionChange versionChange)
        {
            
            this.VersionChange = versionChange;
        }
    }
}
