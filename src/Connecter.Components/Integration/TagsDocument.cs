using sybelio.Diagnostics;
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
    /// Basic repository for Categories that are written in the pre setup file 
    /// that the Cad Application reads for the iniial setup of its Categories.
    /// </summary>
    internal class TagsDocument
    {
        private readonly IFileSystem mFileSystem;

        public string FullPath { get; private set; }

        public FilePath FilePath
        {
            get { return FullPath.ToFilePath(); }
        }

        private readonly string mRootNodeName = "Tags";
        private readonly string mNodeName = "Tag";
        private readonly string mGuidAttributeName = "Guid";
        private readonly string mDocumentFileName = "tags.xml";
       
        /// <summary>
        /// Initializes a new XML document wrapper.
        /// </summary>
        /// <param name="directoryPath">Directory that holds the file.</param>
        public TagsDocument(IFileSystem fileSystem, Connecter.IO.DirectoryPath directoryPath, bool useCategories)
        {
            mFileSystem = fileSystem;

            // Category mode changes the root name, element name, file name and ID attribute, so
            // the two modes never share a file. The Name attribute is the same in both modes.
            if (useCategories)
            {
                mRootNodeName = "Categories";
                mNodeName = "Category";
                mDocumentFileName = "categories.xml";
                mGuidAttributeName = "ID";
            }

            FullPath = directoryPath.GetFilePath(mDocumentFileName).FullPath;
        }

        /// <summary>
        /// Replaces the whole tree, and each tag's Children are written recursively beneath it.
        /// </summary>
        public void SetRootTags(IEnumerable<ITag> rootTags)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;
            root.RemoveNodes();

            AddTags(rootTags, root);
            doc.Save(FullPath);
        }

        public void AddTags(IEnumerable<ITag> tags)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;

            foreach (var tag in tags)
            {
                // A tag without a parent goes under the root. Otherwise its parent element is
                // found by Guid anywhere in the tree; a tag whose parent is not in the file is
                // skipped.
                XElement parent = root;
                if (tag.Parent != null)
                {
                    parent = root.Descendants(mNodeName).FirstOrDefault(n => n.Attribute(mGuidAttributeName).Value == tag.Parent.Guid.ToString());
                    if (parent == null)
                        continue;
                }

                AddTags(new[] { tag }, parent);
            }

            doc.Save(FullPath);
        }

        public void RemoveTags(IEnumerable<ITag> tags)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;

            foreach (var tag in tags)
            {
                // Removing an element also removes its nested child tags. Unknown Guids are
                // skipped.
                var element = root.Descendants(mNodeName).FirstOrDefault(n => n.Attribute(mGuidAttributeName).Value == tag.Guid.ToString());
                if (element != null)
                    element.Remove();
            }

            doc.Save(FullPath);
        }

        public void UpdateTagName(ITag tag)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;

            var element = root.Descendants(mNodeName).FirstOrDefault(n => n.Attribute(mGuidAttributeName).Value == tag.Guid.ToString());

            // Nothing is saved when the tag is not in the file.
            if (element != null)
            {
                element.SetAttributeValue("Name", tag.Name);
                doc.Save(FullPath);
            }
        }

        public void UpdateTagParent(ITag tag, ITag oldParent)
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;

            var element = root.Descendants(mNodeName).FirstOrDefault(n => n.Attribute(mGuidAttributeName).Value == tag.Guid.ToString());

            if (element != null)
            {
                // Detaching and re-adding moves the whole subtree, so the element keeps its
                // children under it.
                // Nothing is saved when the new parent is not in the file or lies inside the
                // moved subtree.
                XElement parentElement = tag.IsRoot ? root : root.Descendants(mNodeName).FirstOrDefault(n => n.Attribute(mGuidAttributeName).Value == tag.Parent.Guid.ToString());
                if (parentElement == null || parentElement.AncestorsAndSelf().Contains(element))
                    return;

                element.Remove();
                if (tag.IsRoot)
                {
                    root.Add(element);
                } 
                else
                {
                    if (parentElement != null)
                    {
                        parentElement.Add(element);
                    }
                }

                doc.Save(FullPath);
            }
        }

        public void ClearTags()
        {
            XDocument doc = OpenDoc();
            XElement root = doc.Root;
            root.RemoveNodes();
            doc.Save(FullPath);
        }

        private void AddTags(IEnumerable<ITag> tags, XElement parent)
        {
            foreach (var tag in tags)
            {
                XElement node = new XElement(mNodeName);
                node.SetAttributeValue("Name", tag.Name);
                // The Guid is written as its ToString() text, the same text that lookups compare
                // with Guid.ToString().
                node.SetAttributeValue(mGuidAttributeName, tag.Guid);

                parent.Add(node);

                AddTags(tag.Children, node);
            }
        }

        private XDocument OpenDoc()
        {
            if (!mFileSystem.FileExists(FullPath))
            {
                CraeteTagsDoc();
            }

            try
            {
                return XDocument.Load(FullPath);
            }
            catch (XmlException e)
            {
                // Only malformed XML triggers recreation, which drops every stored tag. IO errors
                // propagate.
                Log.Error(e, "Error while trying to open categories doc. Will recreate it");

                //Corrupt the file? We can easily recreate it since its not that much of an importance to us
                mFileSystem.DeleteFile(FullPath, false);
                CraeteTagsDoc();
            }

            return XDocument.Load(FullPath);
        }

        private void CraeteTagsDoc()
        {
            // The root element follows the mode, giving <Tags></Tags> or
            // <Categories></Categories>.
            string defaultFile = string.Format(@"<?xml version=""1.0"" encoding=""utf-8"" ?><{0}></{0}>", mRootNodeName);
            mFileSystem.CreateFile(FullPath, Encoding.ASCII.GetBytes(defaultFile));
        }
    }
}
