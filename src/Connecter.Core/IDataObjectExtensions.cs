/*
 * Extension methods on WPF IDataObject for repository and archive-entry payloads, each forwarding
 * to DataObjectService.
 */
using Connecter;

namespace Connecter
{
	public static class IDataObjectExtensions
	{
		public static bool ContainsRepository(this System.Windows.IDataObject data)
		{
			return DataObjectService.ContainsRepository(data);
		}

		public static bool ContainsArchiveEntries(this System.Windows.IDataObject data)
		{
			return DataObjectService.ContainsArchiveEntries(data);
		}

		public static Connecter.Model.BusinessObjects.IRepository GetRepository(this System.Windows.IDataObject data)
		{
			// Both Get methods return null when the format is missing or holds another type, so
			// callers must check the Contains method or test for null.
			return DataObjectService.GetRepositoryFromDataObject(data);
		}

		public static ArchiveEntriesList GetArchiveEntries(this System.Windows.IDataObject data)
		{
			return DataObjectService.GetArchiveEntriesFromDataObject(data);
		}
	}
}
