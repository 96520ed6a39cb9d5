/*
 * Collects the paths of Cinema4D plugin log files found in the per-version Cinema4D folders under
 * app data. Any exception raised while listing folders or files is caught and returned as a failed
 * result, so Locate does not throw.
 */
using Connecter.IO;

using sybelio.IO;

using System;
using System.Collections.Generic;

using Path = System.IO.Path;

namespace Connecter.Components.Integration.Cinema4D
{
    class Cinema4DLogsLocator
    {
        private readonly IFileSystem mFileSystem;

        public Cinema4DLogsLocator( IFileSystem fileSystem )
        {
            mFileSystem = fileSystem;
        }

        public LocateCinema4DLogsResult Locate()
        {
            LocateCinema4DLogsResult result = null;

            try
            {
                var logFilePaths = new List<FilePath>();

                var versionFolders = Cinema4DFoldersService.GetC4DVersionFoldersInAppData( mFileSystem );
                foreach ( var versionDir in versionFolders )
                {
                    // Only files directly inside each version folder are checked; subfolders are
                    // not searched.
                    mFileSystem.SafelyEnumerateFiles( versionDir, System.IO.SearchOption.TopDirectoryOnly, finfo =>
                    {
                        if ( Cinema4DComponentSettings.PluginLogFileName.Equals( finfo.Name ) )
                        {
                            logFilePaths.Add( finfo.FullName.ToFilePath() );
                        }
                    } );
                }

                // The result is still successful when no log file is found, and then it holds an
                // empty list.
                result = LocateCinema4DLogsResult.Successful( logFilePaths );
            }
            catch ( Exception ex )
            {
                result = LocateCinema4DLogsResult.Failed( ex );
            }

            return result;
        }
    }
}
