using System.Linq;
using System.Windows;

using Connecter;
using Connecter.IO;
using Connecter.Model.BusinessObjects;



namespace Connecter.Model
{
	public static class IDragDropDataObjectManagerExtensions
	{
		/// <summary>
		/// Returns true if a DataObject contains a DropList with at least one file in it, wether it was dragged in from this application or not.
		/// Note that the DataObject can contain a DropList with any number of objects in it (from 0 to n) but when this check returns true, it
		/// contains at least one file.
		/// </summary>
		public static bool ContainsFilesInDropList(this IDragDropDataObjectManager manager, DataObject dataObject)
		{
		    // The manager is not consulted; this exists so the check can be called like the other
		    // manager extensions.
		    return DataObjectService.ContainsFilesInDropList(dataObject);
		}

		/// <summary>
		/// Returns true if a DataObject was dragged in from this application and contains a DropList with at least one
		/// file in it. If the DataObject was not dragged in from this application or contains no files, false is returned.
		/// </summary>
		public static bool HasFilesDropListFromThisApp(this IDragDropDataObjectManager manager, DataObject data)
		{
			// Origin is checked first; a foreign DataObject is rejected before its drop list is
			// inspected.
			return manager.IsDataObjectFromThisApplication(data) && manager.ContainsFilesDropList(data);
		}

		public static bool TryGetFilesDropListIfDraggedFromThisApp(this IDragDropDataObjectManager manager, DataObject data, out IDropList dropList)
		{
			if (HasFilesDropListFromThisApp(manager, data))
                return manager.TryGetDropList(data, out dropList);

            // Out parameter is set to null on every false path that skips TryGetDropList.
            dropList = null;
            return false;
		}

		/// <summary>
		/// Returns true if the DataObject was dragged in from this application and contains a DropList.
		/// The DropList can contain zero files, files or folders.
		/// </summary>
		public static bool TryGetDropListIfDraggedFromThisApp(this IDragDropDataObjectManager manager, DataObject data, out IDropList dropList)
		{
			// Unlike the files variant, a drop list with zero files or only folders still returns
			// true here.
			if (manager.IsDataObjectFromThisApplication(data))
				return manager.TryGetDropList(data, out dropList);

			dropList = null;
			return false;
		}

        /// <summary>
        /// Returns null when the data is foreign, holds no files, or no path matches the predicate.
        /// </summary>
        public static FilePath FindFirstFilePathIfDraggedFromThisApp(this IDragDropDataObjectManager manager, DataObject data, System.Func<FilePath, bool> predicate)
		{
			FilePath              filePath = null;
			IDropList  dropList = null;

			// The predicate is only called when a files drop list was obtained, and stops at the
			// first match.
			if (manager.TryGetFilesDropListIfDraggedFromThisApp(data, out dropList))
				filePath = dropList.FilePaths.Where(f => predicate(f)).FirstOrDefault();
				
			return filePath;
		}
	}
}
