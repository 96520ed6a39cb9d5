/*
 * Extension methods on WPF IDataObject that each forward to the matching DataObjectService call,
 * so drag-and-drop handlers can read the application's custom formats with instance syntax.
 */
using System.Collections.Generic;
using System.Windows;

using Connecter;
using Connecter.DragDrop;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
	public static class DataObjectExtensions
	{
		public static bool ContainsItemsCollections(this IDataObject data)
		{
			return DataObjectService.ContainsItemsCollections(data);
		}

		public static IDynamicSubset GetDynamicSubset(this IDataObject data)
		{
			return DataObjectService.GetDynamicSubsetFromDataObject(data);
		}

		public static IEnumerable<IItemsCollection> GetItemsCollections(this IDataObject data)
		{
			return DataObjectService.GetItemsCollectionsFromDataObject(data);
		}

		/// <summary>
		/// Returns null when the data holds no "Connecter.DropTargetData" entry, or holds one of
		/// another type, because of the as cast.
		/// </summary>
		public static DropTargetData GetDropTargetData(this IDataObject data)
		{
			return DataObjectService.GetDropTargetDataFromDataObject(data);
		}
	}
}
