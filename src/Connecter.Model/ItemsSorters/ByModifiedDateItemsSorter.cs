/*
 * Sorts items by their last write time, with earlier times first, and is exported as a shared
 * sorter.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using Connecter;
using Connecter.Common;
using Connecter.Services;

namespace Connecter.Model.ItemsSorters
{
	[Export(typeof(IItemsSorter))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ByModifiedDateItemsSorter
		: ItemsSorterBase
		, IItemsSorter
	{
		public string ID { get { return "Date modified"; } }

		public ByModifiedDateItemsSorter()
			: base( "Date modified", 30 )
		{

		} // ctor

		public int Compare( ISortableItem x, ISortableItem y )
		{
			// Ordering comes entirely from the last write time's own CompareTo, so items written
			// at the same instant rank as equal.
			return x.LastWriteTime.CompareTo( y.LastWriteTime );
		} // Compare     

	} // ByModifiedDateItemsSorter
} // namespace Connecter.Model.ItemsSorters
