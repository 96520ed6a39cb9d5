/*
 * Sorts items by the name of the folder that directly contains them, compared in natural order,
 * and is exported as a shared sorter.
 */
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
	class ByFolderNameItemsSorter
		: ItemsSorterBase
		, IItemsSorter
	{
		public string ID { get { return "Folder"; } }

		public ByFolderNameItemsSorter()
			: base( "Folder", 50 )
		{

		} // ctor

		public int Compare( ISortableItem x, ISortableItem y )
		{
			// Only the last folder name is compared, not the full path, so items in different
			// folders with the same name rank as equal.
			return NaturalSortOrder.StrCmpLogicalW( x.FilePath.DirectoryPath.Name.Value, y.FilePath.DirectoryPath.Name.Value );
		} // Compare     

	} // ByFolderNameItemsSorter
} // namespace Connecter.Model.ItemsSorters
