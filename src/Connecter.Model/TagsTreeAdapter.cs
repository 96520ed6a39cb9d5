/*
 * Exposes the Tag parent and child hierarchy through ITreeAdapter<ITag> as a composition export,
 * with a new instance for each import.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using sybelio.Collections;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
	[Export(typeof(ITreeAdapter<ITag>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class TagsTreeAdapter : ITreeAdapter<ITag>
    {
		/// <summary>
		/// Each node is cast to Tag, so passing any other ITag implementation throws
		/// InvalidCastException.
		/// </summary>
		public ITag Parent(ITag node)
		{
			return ((Tag)node).Parent;
		}

		public IEnumerable<ITag> Children(ITag node)
		{
			return ((Tag)node).Children;
		}

		public int ChildrenCount(ITag node)
		{
			return ((Tag)node).Children.Count();
		}

		public ITag GetChild(ITag node, int index)
		{
			return ((Tag)node).Children.ElementAt(index);
		}
	}
}
