namespace sybelio.IO {
    using System;
    using Connecter.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Deleting the directory is left to Dispose, which returns before the deletion finishes.
    /// </summary>
    public class DirectoryUsageScope : IDisposable {

        private const    int    RetriesCount   = 3;
        private const    double DelayInSeconds = 10;
        private readonly IFileSystem mFileSystem;
        private          bool        mIsDisposed;

        public DirectoryPath DirectoryPath { get; private set; }

        public DirectoryUsageScope(IFileSystem fileSystem, DirectoryPath directoryPath) {
            this.mFileSystem   = fileSystem;
            this.DirectoryPath = directoryPath;
        }

        /// <summary>
        /// Makes at most three attempts. After a false result it waits ten seconds before the next
        /// one, so a persistent failure takes about thirty seconds. An exception skips the delay
        /// and goes straight to the next attempt.
        /// </summary>
        private async Task DeleteDirectoryAsync() {
            int retry = 0;
            while (retry < RetriesCount) {
                try {
                    // A true result ends the loop at once with no further delay.
                    if (await this.mFileSystem.DeleteDirectoryAsync(this.DirectoryPath).ConfigureAwait(false)) {
                        return;
                }

                    await Task.Delay(TimeSpan.FromSeconds(DelayInSeconds)).ConfigureAwait(false);
                }
                catch (Exception) { }

                retry++;
            }
        }

        public void Dispose() {
            if (this.mIsDisposed) {
                return;
            }

            // This is intentionally not awaited. If the folder could not be deleted freeing resources more quickly is 
            // prefereable than looping for a long time and wating for the operation to succeed.
            this.DeleteDirectoryAsync();
            // Set only after the background deletion has started, so a second Dispose never starts
            // another deletion.
            this.mIsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
