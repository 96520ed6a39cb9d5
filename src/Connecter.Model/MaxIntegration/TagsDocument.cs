/*
 * Mirrors the tag tree into categories.xml as nested Category elements carrying Name and an ID
 * attribute holding the tag Guid. Each public method opens the file fresh, edits the XML and saves
 * it, so no document is held between calls. OpenDoc creates the file when missing and recreates it
 * when the XML does not parse. Tags are matched anywhere in the tree by their ID attribute.
 */
using sybelio.IO;
using Connecter.Model.BusinessObjects;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Connecter;
using Connecter.IO;
using System;

namespace Connecter.Model.MaxIntegration
{
	internal class TagsDocument
	{
		private const string DocumentFileName = "categories.xml";

		private readonly IFileSystem mFileSystem;

		public string FullPath { get; private set; }

		public TagsDocument(IFileSystem fileSystem, DirectoryPath directoryPath)
		{
			mFileSystem = fileSystem;
			FullPath = directoryPath.GetFilePath(DocumentFileName).FullPath;
		}

		public void SetRootTags(IEnumerable<ITag> rootTags)
		{
			var doc = OpenDoc();
			var rootNode = doc.Root;
			// Replaces the whole tree: existing categories are removed before the roots and all
			// their descendants are written.
			rootNode.RemoveNodes();
			AddTags(rootTags, rootNode);
			doc.Save(FullPath);
		}

		public void AddTags(IEnumerable<ITag> tags)
		{
			var doc = OpenDoc();
			var rootNode = doc.Root;
			foreach (Tag tag in tags)
			{
				var parentNode = rootNode;
				var parentTag = tag.Parent;
				if (parentTag != null)
				{
					// The parent is looked up by its Guid; if it is not in the file yet,
					// parentNode is null and the tag is skipped.
					parentNode = rootNode.Descendants("Category").FirstOrDefault(n => n.Attribute("ID").Value == parentTag.Guid.ToString());
					if (parentNode == null)
					{
						continue;
					}
				}
				// Goes through the private overload, so the tag's whole Children subtree is
				// written under it.
				AddTags(new[] {tag}, parentNode);
			}
			doc.Save(FullPath);
		}

		public void RemoveTags(IEnumerable<ITag> tags)
		{
			var doc = OpenDoc();
			var rootNode = doc.Root;
			foreach (var tag in tags)
			{
				var node = rootNode.Descendants("Category").FirstOrDefault(n => n.Attribute("ID").Value == tag.Guid.ToString());
				if (node != null)
				{
					// Removing the element also drops all of its descendant categories.
					node.Remove();
				}
			}
			doc.Save(FullPath);
		}

		public void UpdateTagName(ITag tag)
		{
			var doc = OpenDoc();
			var rootNode = doc.Root;
			var categoryNode = rootNode.Descendants("Category").FirstOrDefault(n => n.Attribute("ID").Value == tag.Guid.ToString());
			// A tag that is not in the file is ignored, and the file is left unsaved.
			if (categoryNode != null)
			{
				categoryNode.SetAttributeValue("Name", tag.Name);
				doc.Save(FullPath);
			}
		}

		public void UpdateTagParent(ITag tag, ITag oldParent)
		{
			var doc = OpenDoc();
			var rootNode = doc.Root;
			var tagNode = rootNode.Descendants("Category").FirstOrDefault(n => n.Attribute("ID").Value == tag.Guid.ToString());
			if (tagNode != null)
			{
				// The node is detached with its children kept, then reattached under the new
				// parent. Nothing is saved when the new parent is not in the file or lies inside
				// the moved subtree.
				var parenNode = tag.IsRoot ? rootNode : rootNode.Descendants("Category").FirstOrDefault(n => n.Attribute("ID").Value == tag.Parent.Guid.ToString());
				if (parenNode == null || parenNode.AncestorsAndSelf().Contains(tagNode))
					return;

				tagNode.Remove();
				parenNode.Add(tagNode);
				doc.Save(FullPath);
			}
		}

		public void ClearTags()
		{
			var doc = OpenDoc();
			var rootNode = doc.Root;
			rootNode.RemoveNodes();
			doc.Save(FullPath);
		}

		/// <summary>
		/// Depth-first: each tag is appended to parent, then its children under it. For example,
		/// root A with child B gives a Category A element containing a Category B element.
		/// </summary>
		private void AddTags(IEnumerable<ITag> tags, XElement parent)
		{
			foreach (var tag in tags)
			{
				var tagNode = new XElement("Category");
				tagNode.SetAttributeValue("Name", tag.Name);
				tagNode.SetAttributeValue("ID", tag.Guid);
				parent.Add(tagNode);

				AddTags(tag.Children, tagNode);
			}
		}

		/// <summary>
		/// A file that fails to parse is deleted and recreated empty, so its categories are lost
		/// until the next full SetRootTags. The final load runs outside the try.
		/// </summary>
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
			catch (System.Xml.XmlException ex)
			{
				sybelio.Diagnostics.Log.Error(ex, "Error while trying to open categories doc. Will recreate it");
				mFileSystem.DeleteFile(FullPath, false);
				CraeteTagsDoc();
			}
			return XDocument.Load(FullPath);
		}

		private void CraeteTagsDoc()
		{
			// The empty Categories root is what every other method works on as doc.Root.
			var data = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Categories></Categories>";
			mFileSystem.CreateFile(FullPath, Encoding.ASCII.GetBytes(data));
		}
	}
}
