/*
 * Holds the inputs for a revision review: the item whose revisions are shown, the revisions to
 * fetch, and the directory where downloaded revision files are placed.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    class ReviewVersionActionParams
    {
        public IBaseItem Item { get; private set; }

        /// <summary>
        /// ReviewVersionAction enumerates this once, and its order sets the order of the
        /// per-revision results.
        /// </summary>
        public IEnumerable<IRevisionDetails> Revisions { get; private set; }

        public DirectoryPath VersionDownloadsDirectoryPath { get; private set; }

        public ReviewVersionActionParams(IBaseItem item, IEnumerable<IRevisionDetails> revisions, DirectoryPath versionDownloadsDirectoryPath)
        {
            Item = item;
            Revisions = revisions;
            VersionDownloadsDirectoryPath = versionDownloadsDirectoryPath;
        }
    }
}
