/*
 * Reports a fixed set of plugin folders, given at construction, instead of searching for them.
 */
using Connecter.IO;
using System.Collections.Generic;

namespace Connecter.Components.Integration
{
    internal class FromFoldersApplicationPluginsFoldersLocator : IApplicationPluginsFoldersLocator
    {
        readonly IEnumerable<DirectoryPath> mDirectories;

        /// <summary>
        /// Wraps the single directory in a one-element array and passes it to the sequence
        /// constructor.
        /// </summary>
        public FromFoldersApplicationPluginsFoldersLocator(DirectoryPath directory) :
            this(new DirectoryPath[] { directory })
        {

        }

        public FromFoldersApplicationPluginsFoldersLocator(IEnumerable<DirectoryPath> directories)
        {
            this.mDirectories = directories;
        }

        /// <summary>
        /// Returns the stored sequence itself, so a lazy sequence is evaluated again by each caller
        /// that enumerates it.
        /// </summary>
        public IEnumerable<DirectoryPath> Locate()
        {
            return mDirectories;
        }
    }
}
