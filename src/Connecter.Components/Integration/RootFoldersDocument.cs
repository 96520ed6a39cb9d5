/*
 * Keeps the list of repository root folders in a small XML file, root_folders.xml, as Folder
 * elements under a RootFolders root. Each public method starts from OpenDoc, which loads the file
 * fresh from disk. OpenDoc creates the file when it is missing and deletes and recreates it when
 * the XML cannot be parsed. The method then edits the root's children and saves the whole document
 * back. No state is kept between calls apart from the path, so every change is a full read and
 * rewrite of the file.
 */
using sybelio.IO;
using Connecter;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// Basic repository for Root folders that are written in the pre setup file that the Cad Application reads for the iniial setup of its Root folders..
    /// </summary>
    internal class RootFoldersDocument
    {
        private const string DocumentFileName = "root_folders.xml";

        private readonly IFileSystem mFileSystem;

        public string FullPath { get; private set; }

        public FilePath FilePath
        {
            get { return FullPath.ToFilePath(); }
        }

        /// <summary>
        /// Initializes a new XML document wrapper.
        /// </summary>
        /// <param name="directoryPath">Directory that holds the file.</param>
        public RootFoldersDocument(IFileSystem fileSystem, DirectoryPath directoryPath)
        {
            mFileSystem = fileSystem;
            // Stored as a string because XDocument.Load and Save take the path in that form;
            // FilePath converts it back on demand.
            FullPath = directoryPath.GetFilePath(DocumentFileName).FullPath;
        }

        public void SetFolders(IEnumerable<IRepository> repositories)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;
            // Clearing before adding makes this a full replacement of the list rather than a
            // merge.
            root.RemoveNodes();

            foreach (var repo in repositories)
            {
                root.Add(new XElement("Folder", repo.DirectoryPath.FullPath));
            }

            doc.Save(FullPath);
        }

        public void AddFolders(IEnumerable<IRepository> repositories)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;
           
            foreach (var repo in repositories)
            {
                // There is no duplicate check, so adding a repository already listed leaves two
                // Folder elements with the same path.
                root.Add(new XElement("Folder", repo.DirectoryPath.FullPath));
            }

            doc.Save(FullPath);
        }

        public void RemoveFolders(IEnumerable<IRepository> repositories)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;

            // Elements is a deferred query. Each FirstOrDefault below re-enumerates the current
            // children, so elements removed in earlier iterations are no longer seen.
            var items = root.Elements("Folder");
            foreach (var repo in repositories)
            {
                // Only the first matching element is removed for each repository; if a path is
                // listed twice, one copy stays.
                XElement folder = items.FirstOrDefault(n => repo.DirectoryPath.Equals(n.Value));
                if (folder != null)
                    folder.Remove();
            }

            doc.Save(FullPath);
        }

        /// <summary>
        /// Renames an entry in place. If oldFullPath is not listed, the method returns without
        /// saving. If the new path is already listed, the old entry is dropped instead, so no
        /// duplicate appears. Example: the list holds A and B, and the repository moves from A to
        /// B; A is removed and only B remains.
        /// </summary>
        public void UpdateFolderPath(IRepository repository, DirectoryPath oldFullPath)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;

            var items = root.Elements("Folder");
            XElement folder = items.FirstOrDefault(n => oldFullPath.Equals(n.Value));
            if (folder == null)
                return;

            //The repository (may) already exists in portal, remove the old folder
            if (items.Any(n => repository.DirectoryPath.Equals(n.Value)))
                folder.Remove();
            else
                folder.Value = repository.DirectoryPath.FullPath;

            doc.Save(FullPath);
        }

        public void ClearFolders()
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;
            root.RemoveNodes();
            doc.Save(FullPath);
        }

        private XDocument OpenDoc()
        {
            // Creating the file first lets the load below assume it exists.
            if (!mFileSystem.FileExists(FullPath))
            {
                CreateRootFoldersDoc();
            }

            try
            {
                return XDocument.Load(FullPath);
            }
            catch (XmlException e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while trying to open root folders doc. Will recreate it");

                //Corrupt the file? We can easily recreate it since its not that much of an importance to us
                mFileSystem.DeleteFile(FullPath, false);
                // All folders that were listed in the corrupt file are lost; callers get an empty
                // RootFolders document.
                CreateRootFoldersDoc();
            }

            // Reached only after recreation. If this second load fails as well, its exception goes
            // to the caller.
            return XDocument.Load(FullPath);
        }

        private void CreateRootFoldersDoc()
        {
            string defaultFile = string.Concat(@"<?xml version=""1.0"" encoding=""utf-8"" ?>",
                        @"<RootFolders></RootFolders>");

            // Written as ASCII bytes, which matches the plain-ASCII default content.
            mFileSystem.CreateFile(FullPath, Encoding.ASCII.GetBytes(defaultFile));

        }
    }
}
