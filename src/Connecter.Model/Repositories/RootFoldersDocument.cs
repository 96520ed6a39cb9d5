/*
 * Keeps a root_folders.xml file in a given directory that lists repository folder paths as Folder
 * elements under a RootFolders root. Every public method follows the same steps: OpenDoc loads the
 * file, creating it when it is missing and recreating it when it is malformed; the method edits
 * the root element; and the result is saved back to FullPath. No document is cached between calls,
 * so each call sees what is on disk at that moment.
 */
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Connecter.Model.Repositories
{
    internal class RootFoldersDocument
    {
        //---------------------------------------------------------------------------------------------------------------------
        // Constants
        //---------------------------------------------------------------------------------------------------------------------

        private const string DocumentFileName = "root_folders.xml";

        //---------------------------------------------------------------------------------------------------------------------
        // Members
        //---------------------------------------------------------------------------------------------------------------------

        private readonly IFileSystem mFileSystem;

        /// <summary>
        /// Fixed at construction as the document file name inside the given directory.
        /// </summary>
        public string FullPath { get; private set; }

        //---------------------------------------------------------------------------------------------------------------------
        // Constructors
        //---------------------------------------------------------------------------------------------------------------------

        public RootFoldersDocument(IFileSystem fileSystem, Connecter.IO.DirectoryPath directoryPath)
        {
            mFileSystem = fileSystem;
            FullPath = directoryPath.GetFilePath(DocumentFileName).FullPath;
        }

        //---------------------------------------------------------------------------------------------------------------------
        // Methods
        //---------------------------------------------------------------------------------------------------------------------

        public void SetFolders(IEnumerable<IRepository> repositories)
        {
            XDocument xml = OpenDoc();
            XElement reposList = xml.Root;
            reposList.RemoveNodes();
            foreach (var repo in repositories)
            {
                var repoPath = repo.DirectoryPath.FullPath;
                reposList.Add(new XElement("Folder", repoPath));
            }
            xml.Save(FullPath);
        }

        /// <summary>
        /// Appends one Folder element per repository after the existing ones. A path that is
        /// already listed gets a second element.
        /// </summary>
        public void AddFolders(IEnumerable<IRepository> repositories)
        {
            XDocument xml = OpenDoc();
            XElement reposList = xml.Root;
            foreach (var repo in repositories)
            {
                var repoPath = repo.DirectoryPath.FullPath;
                reposList.Add(new XElement("Folder", repoPath));
            }
            xml.Save(FullPath);
        }

        public void RemoveFolders(IEnumerable<IRepository> repositories)
        {
            XDocument xml = OpenDoc();
            XElement reposList = xml.Root;
            // Elements is lazily evaluated, so each FirstOrDefault below re-reads the live tree
            // and never finds an element that was already removed. Each repository removes at most
            // its first match, found by DirectoryPath.Equals against the element text.
            var folderElements = reposList.Elements("Folder");
            foreach (var repo in repositories)
            {
                var folderElement = folderElements.FirstOrDefault(n =>
                {
                    return repo.DirectoryPath.Equals(n.Value);
                });
                if (folderElement != null)
                {
                    folderElement.Remove();
                }
            }
            xml.Save(FullPath);
        }

        /// <summary>
        /// When the old path is not listed, nothing is changed and the file is not saved.
        /// </summary>
        public void UpdateFolderPath(IRepository repository, Connecter.IO.DirectoryPath oldFullPath)
        {
            XDocument xml = OpenDoc();
            var reposList = xml.Root;
            var folders = reposList.Elements("Folder");
            var folderElement = folders.FirstOrDefault(n =>
            {
                return oldFullPath.Equals(n.Value);
            });
            if (folderElement == null)
            {
                return;
            }

            // When the new path is already listed, the old entry is dropped instead of being
            // renamed, which leaves a single entry for the new path.
            var alreadyExists = folders.Any(n => repository.DirectoryPath.Equals(n.Value));
            if (alreadyExists)
            {
                folderElement.Remove();
            }
            else
            {
                folderElement.Value = repository.DirectoryPath.FullPath;
            }

            xml.Save(FullPath);
        }

        /// <summary>
        /// Leaves an empty RootFolders root on disk.
        /// </summary>
        public void ClearFolders()
        {
            XDocument xml = OpenDoc();
            XElement reposList = xml.Root;
            reposList.RemoveNodes();
            xml.Save(FullPath);
        }

        //---------------------------------------------------------------------------------------------------------------------
        // Private methods
        //---------------------------------------------------------------------------------------------------------------------

        private XDocument OpenDoc()
        {
            // Creates the document when the file does not exist, so XDocument.Load always has a
            // file to read.
            if (!mFileSystem.FileExists(FullPath))
            {
                CreateRootFoldersDoc();
            }
            try
            {
                return XDocument.Load(FullPath);
            }
            catch (XmlException ex)
            {
                // Only XmlException is handled: an unparsable file is logged, deleted and replaced
                // by an empty document. Any other exception from Load propagates.
                Log.Error(ex, "Error while trying to open root folders doc. Will recreate it");
                mFileSystem.DeleteFile(FullPath, false);
                CreateRootFoldersDoc();
            }
            // Reached only after recreation, and it loads the freshly written empty document.
            return XDocument.Load(FullPath);
        }

        private void CreateRootFoldersDoc()
        {
            // Minimal valid document with an empty RootFolders root. Its text is plain ASCII, so
            // the ASCII encoding keeps it intact.
            var text = @"<?xml version=""1.0"" encoding=""utf-8"" ?><RootFolders></RootFolders>";
            mFileSystem.CreateFile(FullPath, Encoding.ASCII.GetBytes(text));
        }
    }
}
