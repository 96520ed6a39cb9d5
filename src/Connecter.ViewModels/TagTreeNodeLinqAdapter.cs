/*
 * Lets generic tree code walk TagTreeNodeViewModel nodes through ITreeAdapter by reading each
 * node's Parent and Children; MEF creates a fresh instance for every import.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using sybelio.Collections;

namespace Connecter.ViewModels {
	[Export(typeof(ITreeAdapter<TagTreeNodeViewModel>))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class TagTreeNodeLinqAdapter : ITreeAdapter<TagTreeNodeViewModel> {
		public TagTreeNodeViewModel Parent(TagTreeNodeViewModel node) {
			// The cast throws InvalidCastException if the parent is of another type.
			return (TagTreeNodeViewModel)node.Parent;
		}

		public IEnumerable<TagTreeNodeViewModel> Children(TagTreeNodeViewModel node) {
			// Cast is lazy, so a child of another type only throws while the sequence is
			// enumerated.
			return node.Children.Cast<TagTreeNodeViewModel>();
		}

		public int ChildrenCount(TagTreeNodeViewModel node) {
			return node.Children.Count;
		}

		public TagTreeNodeViewModel GetChild(TagTreeNodeViewModel node, int index) {
			return (TagTreeNodeViewModel)node.Children[index];
		}
	}
}
