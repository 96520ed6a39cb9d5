/*
 * Declares a tag tree and its nodes. The tree exposes root and selected nodes and raises an event
 * when the selection changes. It can select, deselect, add and delete tags in bulk. Each node
 * links back to its tree and tag.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.UI
{
	public interface ITagsTreeView
	{
		IEnumerable<ITagTreeNodeView> RootTags { get; }
		IEnumerable<ITagTreeNodeView> SelectedTags { get; }

		event EventHandler SelectedTagsChanged;

		void SelectAllRootTags();
		void SetSelectedTags(IEnumerable<ITagTreeNodeView> tags);
		void DeselectAllTags();
		void AddNewRootTag();
		void DeleteTags(IEnumerable<ITagTreeNodeView> tags);
	}

	public interface ITagTreeNodeView
	{
		ITagsTreeView TreeView { get; }
		ITag Tag { get; }
		bool IsSelected { get; }

		/// <summary>
		/// Acts on this node alone, whereas the tree's DeleteTags takes a set of nodes.
		/// </summary>
		void DeleteTag();
		void AddNewSubtag();
		void EnterRenameMode();
	}
}
