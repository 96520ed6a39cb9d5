/*
 * Builds and inspects WPF DataObjects for drag-and-drop and clipboard transfers inside the
 * application, storing each payload under a fixed format name such as "Connecter.Repository". The
 * CreateDataObject overloads stamp each object they return with a per-process marker, which
 * IsDataObjectFromThisApplication later compares, so a receiver can tell data from this running
 * instance apart from data sent by another one. The Contains methods test for a non-null payload
 * and the Get methods cast it with as, so both report a missing payload the same way.
 */
using System.Collections.Generic;
using System.Windows;
using Connecter.DragDrop;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
	public static class DataObjectService
	{
		/// <summary>
		/// Created once per process when the class is first used, so two running instances hold
		/// different values even though both write the same Sender value.
		/// </summary>
		private readonly static string mApplicationDragDropGuid = GuidGenerator.NewStringGuid(false);
		private const string SenderDataObjectFormat = "Sender";
		private const string SenderDataObjectValue = "Connecter";
		private const string ThisAppInstanceGuidObjectFormat = "ThisAppInstanceGuid";

		public static DataObject CreateDataObject()
		{
			var data = new DataObject();
			// Marks the object before returning it; the typed factories that call these overloads
			// get the marker through this step.
			DataObjectService.MarkDataObjectFromThisApp(data);

			return data;
		}

		public static DataObject CreateDataObject(string format, object obj)
		{
			var data = new DataObject(format, obj);
			DataObjectService.MarkDataObjectFromThisApp(data);

			return data;
		}

		public static DataObject CreateDataObjectForTags(IEnumerable<ITag> tags)
		{
			return CreateDataObject("Connecter.Category", tags);
		}

		public static DataObject CreateDataObjectForRepository(IRepository repository)
		{
			return CreateDataObject("Connecter.Repository", repository);
		}

		public static DataObject CreateDataObjectForDynamicSubset(IDynamicSubset subset)
		{
			return new DataObject("Connecter.DynamicSubset", subset);
		}

		public static DataObject CreateDataObjectForItemsCollections(IEnumerable<IItemsCollection> collections)
		{
			return CreateDataObject("Connecter.IItemsCollection", collections);
		}

		public static DataObject CreateDataObjectForArchiveEntries(ArchiveEntriesList dragInfo)
		{
			return CreateDataObject("Connecter.ArchiveEntries", dragInfo);
		}

		public static DataObject CreateDataObjectForFilePath(FilePath filePath)
		{
			return CreateDataObjectForFilePath(filePath.FullPath);
		}

		public static DataObject CreateDataObjectForFilePath(string fileFullPath)
		{
			// A one-entry file drop list: for example "C:\a.txt" becomes a StringCollection
			// holding just that path, which SetFileDropList exposes in the standard file-drop
			// format.
			var fileDropList = new System.Collections.Specialized.StringCollection();
			fileDropList.Add(fileFullPath);

			DataObject data = CreateDataObject();
			data.SetFileDropList(fileDropList);

			return data;
		}

		public static bool ContainsFilesInDropList(DataObject dataObject)
		{
			foreach (var item in dataObject.GetFileDropList())
			{
				// Stops at the first entry PathUtil accepts as a file; a list whose entries
				// PathUtil rejects returns false.
				if (PathUtil.IsFilePath(item))
					return true;
			}

			return false;
		}

		public static void MarkDataObjectFromThisApp(DataObject dataObject)
		{
			dataObject.SetData(ThisAppInstanceGuidObjectFormat, mApplicationDragDropGuid);
			dataObject.SetData(SenderDataObjectFormat, SenderDataObjectValue);
		}

		public static bool IsDataObjectFromThisApplication(DataObject data)
		{
			// object.Equals compares the strings by value, and it returns false when the format is
			// absent and GetData yields null.
			return object.Equals(data.GetData(ThisAppInstanceGuidObjectFormat), mApplicationDragDropGuid);
		}

		public static bool ContainsRepository(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.Repository") != null;
		}

		public static bool ContainsTags(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.Category") != null;
		}

		public static bool ContainsArchiveEntries(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.ArchiveEntries") != null;
		}

		public static bool ContainsItemsCollections(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.IItemsCollection") != null;
		}

		public static DropTargetData GetDropTargetDataFromDataObject(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.DropTargetData") as DropTargetData;
		}

		public static IEnumerable<ITag> GetTagsFromDataObject(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.Category") as IEnumerable<ITag>;
		}

		public static IRepository GetRepositoryFromDataObject(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.Repository") as IRepository;
		}

		public static ArchiveEntriesList GetArchiveEntriesFromDataObject(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.ArchiveEntries") as ArchiveEntriesList;
		}

		public static IDynamicSubset GetDynamicSubsetFromDataObject(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.DynamicSubset") as IDynamicSubset;
		}

		public static IEnumerable<IItemsCollection> GetItemsCollectionsFromDataObject(System.Windows.IDataObject data)
		{
			return data.GetData("Connecter.IItemsCollection") as IEnumerable<IItemsCollection>;
		}
	}
}
