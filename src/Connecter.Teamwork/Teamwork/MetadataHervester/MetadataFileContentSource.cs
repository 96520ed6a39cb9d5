/*
 * Describes where harvested content came from, either an entry inside an archive or a file on a
 * path, built only through the two static factories.
 */
using Connecter.IO;
using System;

namespace Connecter.Teamwork.MetadataHervester
{
    internal class MetadataFileContentSource
    {
        public static MetadataFileContentSource ArchiveEntry()
        {
            // No path is assigned, so FilePath stays null here; readers must check Type before
            // using FilePath.
            return new MetadataFileContentSource() { Type = FileContentLocationType.ArchiveEntry };
        }

        public static MetadataFileContentSource File(FilePath filePath)
        {
            return new MetadataFileContentSource() { Type = FileContentLocationType.File, FilePath = filePath };
        }

        public FilePath FilePath { get; private set; }
        public FileContentLocationType Type { get; private set; }

        /// <summary>
        /// Private so that every instance comes from a factory.
        /// </summary>
        private MetadataFileContentSource()
        {            
        }
    }
}
