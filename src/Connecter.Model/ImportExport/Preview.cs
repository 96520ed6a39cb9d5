/*
 * Stores a preview's full path as a string and rebuilds typed file and directory paths from it on
 * every read.
 */
using Connecter.IO;
using System.IO;
using System.Xml.Serialization;

namespace Connecter.Model.ImportExport
{
    public class Preview
    {
        public string FullPath { get; set; }
        public FilePath FilePath
        {
            get
            {
                return FilePath.Create(this.FullPath);
            }
        }
        public DirectoryPath DirectoryPath { get { return this.FilePath.DirectoryPath; } }
    }
}
